/*
 * Collects the damage a hit deals as two lists, instant entries and over-time entries, and sums
 * them. Callers fill the lists through AddInstant and AddOverTime. The totals are recomputed on
 * every call rather than cached, so later additions show up at once. Every sum goes through the
 * virtual GetDamage, so an over-time entry whose effect is in the listed set adds 0 even though
 * its Value is kept. ToString prints all three totals.
 */
using System.Collections.Generic;
using Ixsarix.Pegasus.Data.Enums;

namespace Ixsarix.Pegasus.Game.DamageSystem
{
    public class DetailedDamageInformation
    {
        /// <summary>
        /// Both lists have public setters; assigning null makes the matching total throw when
        /// foreach reaches it.
        /// </summary>
        public List<OverTimeDamageInformation> OverTimeDamages { get; set; }
        public List<DamageInformation> InstantDamages { get; set; }

        /// <summary>
        /// Both lists start empty, so every total returns 0 until something is added.
        /// </summary>
        public DetailedDamageInformation()
        {
            InstantDamages = new List<DamageInformation>();
            OverTimeDamages = new List<OverTimeDamageInformation>();
        }

        /// <summary>
        ///     Returns the AMOUNT of damage done to a target instantly.
        /// </summary>
        public float GetInstantDamage()
        {
            var result = 0.0f;
            foreach (var damageInformation in InstantDamages)
            {
                result += GetValue(damageInformation);
            }

            return result;
        }

        /// <summary>
        ///     Returns the AMOUNT of damage done to a target inflicting over-time-damage.
        /// </summary>
        public float GetOverTimeDamage()
        {
            // Each entry goes through GetValue, so the non-damaging effects add nothing here.
            var result = 0.0f;
            foreach (var damageInformation in OverTimeDamages)
            {
                result += GetValue(damageInformation);
            }

            return result;
        }

        /// <summary>
        ///     Returns the AMOUNT of all damage combined
        /// </summary>
        public float GetTotalDamage()
        {
            // Both sums are recomputed here; for example, instant entries of 10 and 15 plus an
            // over-time entry of 6 with a listed effect give 25 + 0 = 25.
            return GetInstantDamage() + GetOverTimeDamage();
        }

        /// <summary>
        /// GetDamage is virtual, so OverTimeDamageInformation entries give their own damage.
        /// </summary>
        private float GetValue(DamageInformation damageInformation)
        {
            return damageInformation.GetDamage();
        }

        /// <summary>
        /// Each call appends a new entry; entries for the same target are kept apart and summed,
        /// not merged.
        /// </summary>
        public void AddInstant(DamageTarget target, float damageValue)
        {
            InstantDamages.Add(new DamageInformation
            {
                Target = target,
                Value = damageValue
            });
        }

        /// <summary>
        /// Tick defaults to 2.0 when no time is given; it is only stored and never enters
        /// GetDamage.
        /// </summary>
        public void AddOverTime(DamageTarget target, float damageValue,
            PlayerTempEffectIdentifiers tempEffect, float time = 2.0f)
        {
            OverTimeDamages.Add(new OverTimeDamageInformation
            {
                Target = target,
                Value = damageValue,
                Effect = tempEffect,
                Tick = time
            });
        }

        public override string ToString()
        {
            return $"Instant: {GetInstantDamage()} | OverTime: {GetOverTimeDamage()} | Total: {GetTotalDamage()}";
        }
    }

    /// <summary>
    /// Over-time entry that keeps the inherited target and value and adds a tick and an effect.
    /// </summary>
    public class OverTimeDamageInformation : DamageInformation
    {
        public float Tick { get; set; }
        public PlayerTempEffectIdentifiers Effect { get; set; }

        /// <summary>
        /// Overrides the base method, so the effect check below applies to every total.
        /// </summary>
        public override float GetDamage()
        {
            // Any effect in this case list yields 0 whatever Value holds; every other effect falls
            // through to the plain Value.
            switch (Effect)
            {
                case (PlayerTempEffectIdentifiers)4014:
                case (PlayerTempEffectIdentifiers)3507:
                case (PlayerTempEffectIdentifiers)3506:
                case (PlayerTempEffectIdentifiers)4005:
                case (PlayerTempEffectIdentifiers)3505:
                case (PlayerTempEffectIdentifiers)3500:
                case (PlayerTempEffectIdentifiers)3503:
                case (PlayerTempEffectIdentifiers)4017:
                case (PlayerTempEffectIdentifiers)4003:
                case (PlayerTempEffectIdentifiers)4009:
                case (PlayerTempEffectIdentifiers)4012:
                case (PlayerTempEffectIdentifiers)4013:
                case (PlayerTempEffectIdentifiers)4008:
                case (PlayerTempEffectIdentifiers)4020:
                case (PlayerTempEffectIdentifiers)4021:
                case (PlayerTempEffectIdentifiers)4010:
                case (PlayerTempEffectIdentifiers)4011:
                case (PlayerTempEffectIdentifiers)4002:
                case (PlayerTempEffectIdentifiers)4022:
                case (PlayerTempEffectIdentifiers)4038:
                case (PlayerTempEffectIdentifiers)3501:
                case (PlayerTempEffectIdentifiers)3504:
                    return 0;
            }

            // Unlisted effects count at their full stored value.
            return base.GetDamage();
        }

        public override string ToString()
        {
            // The damage printed here is 0 for the listed effects, as in GetOverTimeDamage.
            return $"DOT - Target: {Target} | Effect: {Effect} | Damage: {GetDamage()}";
        }
    }

    /// <summary>
    /// Base entry; since GetDamage is virtual, a subclass decides how Value becomes damage.
    /// </summary>
    public class DamageInformation
    {
        public DamageTarget Target { get; set; }
        public float Value { get; set; }

        public virtual float GetDamage()
        {
            return Value;
        }

        public override string ToString()
        {
            // Prints GetDamage rather than Value, so an overriding subclass would change the
            // number shown unless it also overrides ToString.
            return $"INSTANT - Target: {Target} | Damage: {GetDamage()}";
        }
    }
}

/*
 * Scales each damage entry of a hit by the defending character's skills and class, as one layer of
 * damage reduction in the balancing simulation. GetRemainingDamage walks the instant and over-time
 * entries. It asks GetSkillDamageModifier for a multiplier per damage target, adds the PSI
 * multiplier when the weapon's cause is PSI, and writes the scaled amount back into each entry.
 * GetSkillDamageModifier combines an action-modifier factor from the character's skills with a
 * per-class GamePlaySetting read through GetClassSpecificResistanceModifier. It then turns that
 * into a multiplier with a floor or, when setting 311 is active and positive, without one. The
 * simulation object's Class and skill provider are the only character state read.
 */
using System.Linq;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.Extensions;
using Ixsarix.Pegasus.Game.Contracts;
using Ixsarix.Pegasus.Game.DamageSystem;
using uneX.Hurricane;

namespace Ixsarix.Pegasus.Game.GamePlay.Simulation
{
    /// <summary>
    /// As an IDamageReductionLayer it changes the entries of the DetailedDamageInformation it is
    /// given in place, and the float it returns is that object's total after the rewrite, so
    /// callers see both effects.
    /// </summary>
    public class CharacterSkillReductionLayer : IDamageReductionLayer
    {
       /// <summary>
       /// Supplies the character class that picks the per-class settings and the skill provider
       /// that every action-modifier factor is computed from.
       /// </summary>
       private readonly IBalancingSimulationObject _simulationObject;
       /// <summary>
       /// Source of the GamePlaySetting entries; each lookup below scans them by Identifier.
       /// </summary>
       private readonly IDefinitionPoolService _poolService;

        public CharacterSkillReductionLayer(IBalancingSimulationObject simulationObject)
        {
            _simulationObject = simulationObject;
            // The pool service is resolved from the container once, here, while IActionModService
            // is fetched again on each modifier call.
            _poolService = IoC.Get<IDefinitionPoolService>();
        }

        /// <summary>
        /// For every entry the multiplier is the skill modifier for that entry's own target, times
        /// the PSI multiplier when the weapon's cause is PSI. Entries of one hit can carry
        /// different targets and so get different multipliers. Worked trace: a FIRE entry of 100
        /// with a skill result of 0.5 gets 0.74; if the weapon is PSI with a resist factor of 0.5
        /// it also gets 0.85, and the entry becomes 100 × 0.85 × 0.74 = 62.9.
        /// </summary>
        public float GetRemainingDamage(Weapon weapon, Damage damage, DetailedDamageInformation detailedDamageInformation)
        {
            foreach (DamageInformation directDamage in detailedDamageInformation.InstantDamages)
            {
                float resistanceModifier = GetSkillDamageModifier(directDamage.Target);
                float resistanceModifiers = 1.0f;
                // The PSI check looks at the weapon's damage cause, not at the entry's target, so
                // each entry of a PSI weapon gets this multiplier whatever its target, and a
                // PSI-target entry then carries both the PSI and the skill reduction.
                if (weapon.GetDamageCause() == Data.Enums.DamageCause.PSI) resistanceModifiers *= GetPSIDamageModifier();
                resistanceModifiers *= resistanceModifier;
                // Value is overwritten with the scaled amount rather than reduced by a difference,
                // and the factors simply multiply, so their order does not matter.
                directDamage.Value = directDamage.GetDamage() * resistanceModifiers;
            }

            // Over-time entries get exactly the same treatment as instant ones; a change to one
            // loop has to be mirrored in the other to keep both kinds of damage consistent.
            foreach (OverTimeDamageInformation overTimeDamage in detailedDamageInformation.OverTimeDamages)
            {
                float resistanceModifier = GetSkillDamageModifier(overTimeDamage.Target);
                float resistanceModifiers = 1.0f;
                if (weapon.GetDamageCause() == Data.Enums.DamageCause.PSI) resistanceModifiers *= GetPSIDamageModifier();
                resistanceModifiers *= resistanceModifier;
                overTimeDamage.Value = overTimeDamage.GetDamage() * resistanceModifiers;
            }

            // The total is read only after both loops have rewritten the entries, so it reflects
            // the reduced values.
            return detailedDamageInformation.GetTotalDamage();
        }

        /// <summary>
        /// Damage are equal for all skills, spezial for spezialist.
        /// </summary>
        private float GetPSIDamageModifier()
        {
            IActionModService actionModifierService = IoC.Get<IActionModService>();
            // Each unit of the specialist PSI-resist factor removes 30% of PSI damage, with only a
            // lower bound of 0.7. A factor of 0 gives 1 (no reduction), 0.5 gives 0.85, 1 gives
            // 0.7, and any larger factor stays at 0.7; a negative factor would push the multiplier
            // above 1.
            return System.Math.Max(0.7f, 1f - (0.30f * actionModifierService.GetFactor((int) PegasusActionModifier.SPEZIALIST_PSY_RESIST, _simulationObject.CharacterSkillInformationProvider)));
        }

        /// <summary>
        /// Reads one setting per class and target. The identifiers form a grid: the class picks a
        /// block of ten (271 soldier, 281 mercenary, 291 technologist, 301 specialist) and the
        /// target picks the offset in the order PSI, KIN, DEX, PIERCING, EXPLOSIVES, FIRE, ACID,
        /// TOXIC, ELECTRO, CHEMICAL. For example, a technologist against FIRE reads 291 + 5 = 296.
        /// Adding a class or target means extending both switch levels and keeping the grid clear
        /// of 311, which GetSkillDamageModifier reads.
        /// </summary>
        private float GetClassSpecificResistanceModifier(Data.Enums.DamageTarget damageType)
        {
            switch (damageType)
            {
                case Data.Enums.DamageTarget.PSI:
                {
                    switch (_simulationObject.Class)
                    {
                        case Data.Enums.CharacterClass.SOLDIER:
                            // Each call scans the pool anew; nothing is cached between hits, so a
                            // changed setting takes effect on the next lookup.
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 271).Value;
                        case Data.Enums.CharacterClass.MERCENARY:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 281).Value;
                        case Data.Enums.CharacterClass.TECHNOLOGIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 291).Value;
                        case Data.Enums.CharacterClass.SPECIALIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 301).Value;
                    }

                    // A class without a case leaves the outer switch here and falls through to the
                    // neutral 1.0 at the end.
                    break;
                }
                case Data.Enums.DamageTarget.KIN:
                {
                    switch (_simulationObject.Class)
                    {
                        case Data.Enums.CharacterClass.SOLDIER:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 272).Value;
                        case Data.Enums.CharacterClass.MERCENARY:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 282).Value;
                        case Data.Enums.CharacterClass.TECHNOLOGIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 292).Value;
                        case Data.Enums.CharacterClass.SPECIALIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 302).Value;
                    }

                    break;
                }
                case Data.Enums.DamageTarget.DEX:
                {
                    switch (_simulationObject.Class)
                    {
                        case Data.Enums.CharacterClass.SOLDIER:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 273).Value;
                        case Data.Enums.CharacterClass.MERCENARY:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 283).Value;
                        case Data.Enums.CharacterClass.TECHNOLOGIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 293).Value;
                        case Data.Enums.CharacterClass.SPECIALIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 303).Value;
                    }

                    break;
                }
                case Data.Enums.DamageTarget.PIERCING:
                {
                    switch (_simulationObject.Class)
                    {
                        case Data.Enums.CharacterClass.SOLDIER:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 274).Value;
                        case Data.Enums.CharacterClass.MERCENARY:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 284).Value;
                        case Data.Enums.CharacterClass.TECHNOLOGIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 294).Value;
                        case Data.Enums.CharacterClass.SPECIALIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 304).Value;
                    }

                    break;
                }
                case Data.Enums.DamageTarget.EXPLOSIVES:
                {
                    switch (_simulationObject.Class)
                    {
                        case Data.Enums.CharacterClass.SOLDIER:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 275).Value;
                        case Data.Enums.CharacterClass.MERCENARY:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 285).Value;
                        case Data.Enums.CharacterClass.TECHNOLOGIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 295).Value;
                        case Data.Enums.CharacterClass.SPECIALIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 305).Value;
                    }

                    break;
                }
                case Data.Enums.DamageTarget.FIRE:
                {
                    switch (_simulationObject.Class)
                    {
                        case Data.Enums.CharacterClass.SOLDIER:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 276).Value;
                        case Data.Enums.CharacterClass.MERCENARY:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 286).Value;
                        case Data.Enums.CharacterClass.TECHNOLOGIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 296).Value;
                        case Data.Enums.CharacterClass.SPECIALIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 306).Value;
                    }

                    break;
                }
                case Data.Enums.DamageTarget.ACID:
                {
                    switch (_simulationObject.Class)
                    {
                        case Data.Enums.CharacterClass.SOLDIER:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 277).Value;
                        case Data.Enums.CharacterClass.MERCENARY:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 287).Value;
                        case Data.Enums.CharacterClass.TECHNOLOGIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 297).Value;
                        case Data.Enums.CharacterClass.SPECIALIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 307).Value;
                    }

                    break;
                }
                case Data.Enums.DamageTarget.TOXIC:
                {
                    switch (_simulationObject.Class)
                    {
                        case Data.Enums.CharacterClass.SOLDIER:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 278).Value;
                        case Data.Enums.CharacterClass.MERCENARY:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 288).Value;
                        case Data.Enums.CharacterClass.TECHNOLOGIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 298).Value;
                        case Data.Enums.CharacterClass.SPECIALIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 308).Value;
                    }

                    break;
                }
                case Data.Enums.DamageTarget.ELECTRO:
                {
                    switch (_simulationObject.Class)
                    {
                        case Data.Enums.CharacterClass.SOLDIER:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 279).Value;
                        case Data.Enums.CharacterClass.MERCENARY:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 289).Value;
                        case Data.Enums.CharacterClass.TECHNOLOGIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 299).Value;
                        case Data.Enums.CharacterClass.SPECIALIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 309).Value;
                    }

                    break;
                }
                case Data.Enums.DamageTarget.CHEMICAL:
                {
                    switch (_simulationObject.Class)
                    {
                        case Data.Enums.CharacterClass.SOLDIER:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 280).Value;
                        case Data.Enums.CharacterClass.MERCENARY:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 290).Value;
                        case Data.Enums.CharacterClass.TECHNOLOGIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 300).Value;
                        case Data.Enums.CharacterClass.SPECIALIST:
                            return _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 310).Value;
                    }

                    break;
                }
            }

            // Reached for any target or class not listed above; 1.0 leaves the skill factor
            // unchanged in the product that GetSkillDamageModifier forms with it.
            return 1.0f;
        }

        /// <summary>
        /// Builds a raw value, result, and turns it into a damage multiplier. For PSI, KIN, DEX,
        /// PIERCING, EXPLOSIVES, FIRE and ACID, result is the skill factor for that target times
        /// the class setting. CHEMICAL forces 0 and every other target keeps 1. A larger result
        /// means more damage removed on both paths at the end.
        /// </summary>
        private float GetSkillDamageModifier(Data.Enums.DamageTarget target)
        {
            IActionModService actionModifierService = IoC.Get<IActionModService>();
            var result = 1f;

            switch (target)
            {
                case Data.Enums.DamageTarget.PSI:
                    // Example: a skill factor of 0.5 and a class setting of 1 give result 0.5,
                    // which the default formula below turns into 0.74.
                    result = actionModifierService.GetFactor((int) PegasusActionModifier.SPEZ_PSY_CLASS_MOD, _simulationObject.CharacterSkillInformationProvider) * GetClassSpecificResistanceModifier(target);
                    break;
                case Data.Enums.DamageTarget.KIN:
                    result = actionModifierService.GetFactor((int) PegasusActionModifier.SPEZ_KIN_CLASS_MOD, _simulationObject.CharacterSkillInformationProvider) * GetClassSpecificResistanceModifier(target);
                    break;
                case Data.Enums.DamageTarget.DEX:
                    result = actionModifierService.GetFactor((int) PegasusActionModifier.SPEZ_DEX_CLASS_MOD, _simulationObject.CharacterSkillInformationProvider) * GetClassSpecificResistanceModifier(target);
                    break;
                case Data.Enums.DamageTarget.PIERCING:
                    result = actionModifierService.GetFactor((int) PegasusActionModifier.SPEZ_PIRC_CLASS_MOD, _simulationObject.CharacterSkillInformationProvider) * GetClassSpecificResistanceModifier(target);
                    break;
                case Data.Enums.DamageTarget.EXPLOSIVES:
                    result = actionModifierService.GetFactor((int) PegasusActionModifier.SPEZ_EXPL_CLASS_MOD, _simulationObject.CharacterSkillInformationProvider) * GetClassSpecificResistanceModifier(target);
                    break;
                case Data.Enums.DamageTarget.FIRE:
                    result = actionModifierService.GetFactor((int) PegasusActionModifier.SPEZ_FIRE_CLASS_MOD, _simulationObject.CharacterSkillInformationProvider) * GetClassSpecificResistanceModifier(target);
                    break;
                case Data.Enums.DamageTarget.ACID:
                    result = actionModifierService.GetFactor((int) PegasusActionModifier.SPEZ_ACID_CLASS_MOD, _simulationObject.CharacterSkillInformationProvider) * GetClassSpecificResistanceModifier(target);
                    break;
                case Data.Enums.DamageTarget.CHEMICAL:
                    // With result 0, CHEMICAL gets 1 - 0 = 1 on both paths, so this layer never
                    // reduces it.
                    result = 0.0f;
                    break;
                default:
                    // Targets without a case, such as TOXIC and ELECTRO, keep 1. That gives a
                    // multiplier of 0.48 on the default path, or 0 (all damage removed) when
                    // setting 311 is active.
                    result = 1f;
                    break;
            }

            // Only an active setting 311 counts here, unlike the class settings, which are read
            // without an IsActive filter; a missing or inactive one leaves the default below. When
            // it is active and positive, the result is used directly as a fraction of damage
            // removed. That path has no floor, so a result above 1 makes the multiplier negative.
            if (_poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 311 && x.IsActive)?.Value > 0)
            {
                // Example: result 0.25 keeps 75% of the damage, and result 0 keeps all of it.
                return 1.0f - result;
            }
            // Each unit of result removes 52% of the damage, floored at 0.3. Result 0.5 gives 0.74
            // and result 1 gives 0.48. From about 1.35 (0.7 / 0.52) upward the floor holds the
            // multiplier at 0.3, while a result of 0 or below gives 1 or more.
            return System.Math.Max(0.3f, 1f - (0.52f * result));
        }
    }
}

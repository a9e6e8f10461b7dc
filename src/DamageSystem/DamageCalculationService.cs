/*
 * Computes weapon damage figures from definition records: instant and over-time damage per shot
 * and per click, clip and burst counts, shots and clips used in a time span, and the time needed
 * to reach a damage total. Definitions are either read from a virtual file system through five
 * definition databases when the object is built, or passed in as ready lists, and every lookup is
 * then a linear search over those lists. A weapon plus an id is resolved to an Ammo, Shot or
 * Damage record by GetDamageInformation, and GetDamageDefinition narrows that to one Damage
 * record. That record's four instant and four over-time slots are scaled by the weapon's
 * DamageModifier into a DetailedDamageInformation. Time-based methods combine ShotTime, ShotGap,
 * ClipSize, AmmoUse and a reload time.
 */
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Contracts;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Converter;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Maps;
using Ixsarix.Pegasus.Data.Enums;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using DamageTarget = Ixsarix.Pegasus.Data.Enums.DamageTarget;

namespace Ixsarix.Pegasus.Game.DamageSystem
{
    /// <summary>
    /// Holds no state beyond the definition lists, which are filled once in a constructor and then
    /// only read, so results depend only on those lists and the arguments.
    /// </summary>
    public class DamageCalculationService : IDamageCalculationService
    {
        /// <summary>
        /// Read only by LoadDefinitions, and stays null when the list constructor is used.
        /// </summary>
        private readonly IVirtualFileSystem _virtualFileSystem;
        /// <summary>
        /// The database fields are created and queried only in LoadDefinitions, and they stay null
        /// when the list constructor is used.
        /// </summary>
        private DefinitionDatabase<WeaponMap, Weapon> _weaponDefinitionDatabase;
        private DefinitionDatabase<AmmoMap, Ammo> _ammoDefinitionDatabase;
        private DefinitionDatabase<DamageMap, Damage> _damageDefinitionDatabase;
        private DefinitionDatabase<ShotMap, Shot> _shotDefinitionDatabase;
        private DefinitionDatabase<WeaponFamilyMap, WeaponFamily> _weaponFamilyDefinitionDatabase;

        /// <summary>
        /// Every lookup in the class searches these lists with a first match, so with duplicate
        /// identifiers the earlier entry wins; they must be non-null before any calculation runs.
        /// </summary>
        private List<Weapon> _weaponDefinitions;
        private List<Ammo> _ammoDefinitions;
        private List<Damage> _damageDefinitions;
        private List<Shot> _shotDefinitions;
        private List<WeaponFamily> _weaponFamilies;

        /// <summary>
        /// Loads all definitions eagerly, so building the service reads all five sets from the file
        /// system.
        /// </summary>
        public DamageCalculationService(IVirtualFileSystem virtualFileSystem)
        {
            if (virtualFileSystem == null) throw new ArgumentNullException(nameof(virtualFileSystem));
            _virtualFileSystem = virtualFileSystem;
            LoadDefinitions();
        }
        /// <summary>
        /// Stores the given list references without copying or null checks, so later changes the
        /// caller makes to these lists are seen by every calculation.
        /// </summary>
        public DamageCalculationService(List<Weapon> weaponDefinitions, List<Ammo> ammoDefinitions, List<Damage> damageDefinitions, List<Shot> shotDefinitions, List<WeaponFamily> weaponFamilies)
        {
            _damageDefinitions = damageDefinitions;
            _ammoDefinitions = ammoDefinitions;
            _weaponDefinitions = weaponDefinitions;
            _shotDefinitions = shotDefinitions;
            _weaponFamilies = weaponFamilies;
        }

        private void LoadDefinitions()
        {
            _weaponDefinitionDatabase = new DefinitionDatabase<WeaponMap, Weapon>();
            _ammoDefinitionDatabase = new DefinitionDatabase<AmmoMap, Ammo>();
            _damageDefinitionDatabase = new DefinitionDatabase<DamageMap, Damage>();
            _shotDefinitionDatabase = new DefinitionDatabase<ShotMap, Shot>();
            _weaponFamilyDefinitionDatabase = new DefinitionDatabase<WeaponFamilyMap, WeaponFamily>();

            // ToList turns each database result into a list, so later lookups search these stored
            // lists rather than calling Get again.
            _shotDefinitions = _shotDefinitionDatabase.Get(_virtualFileSystem).ToList();
            _weaponDefinitions = _weaponDefinitionDatabase.Get(_virtualFileSystem).ToList();
            _ammoDefinitions = _ammoDefinitionDatabase.Get(_virtualFileSystem).ToList();
            _damageDefinitions = _damageDefinitionDatabase.Get(_virtualFileSystem).ToList();
            _weaponFamilies = _weaponFamilyDefinitionDatabase.Get(_virtualFileSystem).ToList();
        }

        /// <summary>
        /// Resolves the weapon and its damage definition separately for each half; an unknown or
        /// inactive weapon id makes GetWeapon return null, which then fails when its WeaponType is
        /// read.
        /// </summary>
        public float GetTotalDamagePerShot(int weaponIdentifier, int ammoShotOrDamageId, float time = -1)
        {
            var instant = GetInstantDamageValue(weaponIdentifier, ammoShotOrDamageId);
            var overTime = GetDamageOverTimeValue(weaponIdentifier, ammoShotOrDamageId, time);

            return instant + overTime;
        }

        /// <summary>
        /// The same damageInformation object is passed to both halves, so a caller-supplied
        /// instance collects the instant entries and the over-time entries together.
        /// </summary>
        public float GetTotalDamagePerShot(Weapon weapon,
            int ammoShotOrDamageId, float time = -1,
            DetailedDamageInformation damageInformation = null)
        {
            var instant = GetInstantDamageValue(weapon, ammoShotOrDamageId, damageInformation);
            var overTime = GetDamageOverTimeValue(weapon, ammoShotOrDamageId, time, damageInformation);
            return instant + overTime;
        }

        /// <summary>
        /// Liefert den Gesamtschaden pro Klick
        /// </summary>
        /// <param name="weaponIdentifier"></param>
        /// <param name="ammoShotOrDamageId"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public float GetTotalDamagePerClick(int weaponIdentifier, int ammoShotOrDamageId, float time = -1)
        {
            // GetWeapon returns only active weapons, so an inactive id behaves like an unknown
            // one.
            var weapon = GetWeapon(weaponIdentifier);
            return GetTotalDamagePerClick(weapon, ammoShotOrDamageId, time);
        }

        /// <summary>
        /// Liefert den Gesamtschaden pro Klick
        /// </summary>
        /// <param name="weapon"></param>
        /// <param name="ammoShotOrDamageId"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public float GetTotalDamagePerClick(Weapon weapon, int ammoShotOrDamageId, float time = -1)
        {
            // ShotCount 0 counts as a single shot, e.g. 12 damage per shot with ShotCount 3 gives
            // 36, and with ShotCount 0 gives 12.
            return (GetTotalDamagePerShot(weapon, ammoShotOrDamageId, time) * (weapon.ShotCount == 0 ? 1 : weapon.ShotCount));
        }

        public DetailedDamageInformation GetTotalDamageDetailPerClick(Weapon weapon,
            int ammoShotOrDamageId, float time = -1)
        {
            // The breakdown is first filled for a single shot and then each entry's Value is
            // scaled in place, so the entries hold per-click values when returned.
            var detailedDamage = new DetailedDamageInformation();
            GetTotalDamagePerShot(weapon, ammoShotOrDamageId, time, detailedDamage);
            // Same rule as GetTotalDamagePerClick: ShotCount 0 counts as one shot.
            int shots = weapon.ShotCount == 0 ? 1 : weapon.ShotCount;

            foreach (var di in detailedDamage.InstantDamages)
            {
                di.Value = di.Value * shots;
            }

            foreach (var dot in detailedDamage.OverTimeDamages)
            {
                dot.Value = dot.Value * shots;
            }

            return detailedDamage;
        }
        /// <summary>
        /// Gets the number of bursts per Clip, this only makes sense
        /// for weapons that have a magazine. Returns inifity for every
        /// other weapon.
        /// </summary>
        /// <param name="weapon"></param>
        /// <returns></returns>
        public float GetBurstsPerClip(Weapon weapon)
        {
            // A non-positive AmmoUse or ClipSize means no magazine, and infinity is returned
            // instead of dividing.
            if (weapon.AmmoUse <= 0 || weapon.ClipSize <= 0)
                return float.PositiveInfinity;
            // ClipSize and AmmoUse are integers here, so the division truncates, e.g. ClipSize 30
            // with AmmoUse 4 gives 7 bursts.
            return weapon.ClipSize / weapon.AmmoUse;
        }

        /// <summary>
        /// Gets the number of shots per clip, this only makes sense
        /// for weapons that have a magazine. Returns infinity for
        /// every other weapon
        /// </summary>
        /// <param name="weapon"></param>
        /// <returns></returns>
        public float GetShotsPerClip(Weapon weapon)
        {
            if (weapon.AmmoUse <= 0 || weapon.ClipSize <= 0)
                return float.PositiveInfinity;
            // Unlike the per-click methods, ShotCount 0 is not treated as 1 here, so it yields 0;
            // e.g. 30 / 3 = 10 bursts times ShotCount 2 gives 20 shots.
            return GetBurstsPerClip(weapon) * weapon.ShotCount;
        }

        /// <summary>
        /// Liefert den DoT Damage
        /// </summary>
        /// <param name="weaponIdentifier"></param>
        /// <param name="ammoShotOrDamageId"></param>
        /// <param name="detailedDamage"></param>
        /// <param name="time">Zeit in Sekunden, 0 = 0 Sekunden, 1 = 2-3 Sekunden, 2 = 4-5 Sekunden</param>
        /// <returns></returns>
        public float GetDamageOverTimeValue(int weaponIdentifier, int ammoShotOrDamageId, float time = -1, DetailedDamageInformation detailedDamage = null)
        {
            // The time argument is turned into a number of ticks by GetDotDamage; the default -1
            // asks for its estimated total over the full duration instead.
            var weaponDefinition = GetWeapon(weaponIdentifier);
            var dmgInfo = GetDamageInformation(weaponDefinition, ammoShotOrDamageId);

            var overTimeDamage = GetDotDamage(detailedDamage, weaponDefinition, dmgInfo, time);
            return overTimeDamage.GetOverTimeDamage();
        }

        /// <summary>
        /// Liefert den DoT Schaden
        /// </summary>
        /// <param name="weapon"></param>
        /// <param name="ammoShotOrDamageId"></param>
        /// <param name="time"></param>
        /// <param name="detailedDamage"></param>
        /// <returns></returns>
        public float GetDamageOverTimeValue(Weapon weapon, int ammoShotOrDamageId, float time = -1, DetailedDamageInformation detailedDamage = null)
        {
            var dmgInfo = GetDamageInformation(weapon, ammoShotOrDamageId);
            var overTimeDamage = GetDotDamage(detailedDamage, weapon, dmgInfo, time);

            return overTimeDamage.GetOverTimeDamage();
        }

        /// <summary>
        /// Liefert den Instant Damage
        /// </summary>
        /// <param name="ammoShotOrDamageId"></param>
        /// <param name="weaponIdentifier"></param>
        /// <param name="detailedDamage"></param>
        /// <returns></returns>
        public float GetInstantDamageValue(int weaponIdentifier, int ammoShotOrDamageId, DetailedDamageInformation detailedDamage = null)
        {
            // Throws InvalidOperationException, through GetInstantDamage, when the id resolves to
            // no damage definition.
            var weaponDefinition = GetWeapon(weaponIdentifier);
            var dmgInfo = GetDamageInformation(weaponDefinition, ammoShotOrDamageId);

            var instantDamage = GetInstantDamage(detailedDamage, weaponDefinition, dmgInfo);
            return instantDamage.GetInstantDamage();
        }

        /// <summary>
        /// Liefert den Instant Schaden
        /// </summary>
        /// <param name="weapon"></param>
        /// <param name="ammoShotOrDamageId"></param>
        /// <param name="detailedDamage"></param>
        /// <returns></returns>
        public float GetInstantDamageValue(Weapon weapon, int ammoShotOrDamageId, DetailedDamageInformation detailedDamage = null)
        {
            var dmgInfo = GetDamageInformation(weapon, ammoShotOrDamageId);

            var instantDamage = GetInstantDamage(detailedDamage, weapon, dmgInfo);
            return instantDamage.GetInstantDamage();
        }

        /// <summary>
        /// Gibt an ob eine Waffe mit der übergebenen Id ein Magazin hat
        /// </summary>
        /// <param name="weapon"></param>
        /// <returns></returns>
        private bool HasMagazine(Weapon weapon)
        {
            // Returns false for the eight listed weapon type codes and true for every other code.
            if (weapon.WeaponType == 0 || weapon.WeaponType == 1 ||
                weapon.WeaponType == 9 || weapon.WeaponType == 8 ||
                weapon.WeaponType == 15 || weapon.WeaponType == 14 ||
                weapon.WeaponType == 10 || weapon.WeaponType == 12)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gibt zur Beschossdefinition oder Ammo die entsprechende Damage Definition zurück
        /// </summary>
        /// <param name="weapon"></param>
        /// <param name="ammoShotOrDamageId"></param>
        /// <returns></returns>
        public IIxsarixDefinition GetDamageInformation(Weapon weapon, int ammoShotOrDamageId)
        {
            // For these four weapon type codes a negative id names a Damage record by its absolute
            // value and any other id, zero included, names a Shot record.
            if (weapon.WeaponType == 11 ||
                weapon.WeaponType == 9 || weapon.WeaponType == 8 ||
                weapon.WeaponType == 10)
            {
                if (ammoShotOrDamageId < 0)
                {
                    // E.g. -17 looks up the Damage record with identifier 17.
                    return GetDamageDefinition(Math.Abs(ammoShotOrDamageId));
                }
                return _shotDefinitions.Where(entry => entry.Identifier == ammoShotOrDamageId).FirstOrDefault();
            }

            // For all other weapon types zero or a negative id names a Damage record by absolute
            // value and a positive id names an Ammo record; a missing record gives null, which the
            // damage helpers turn into InvalidOperationException.
            if (ammoShotOrDamageId <= 0)
                return GetDamageDefinition(Math.Abs(ammoShotOrDamageId));

            return GetAmmo(ammoShotOrDamageId);
        }

        /// <summary>
        /// Returns the first Damage with that identifier, or null if none matches.
        /// </summary>
        private Damage GetDamageDefinition(int damageId)
        {
            return _damageDefinitions.Where(entry => entry.Identifier == damageId).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first Ammo with that identifier, or null if none matches.
        /// </summary>
        private Ammo GetAmmo(int ammoId)
        {
            return _ammoDefinitions.Where(entry => entry.Identifier == ammoId).FirstOrDefault();
        }

        /// <summary>
        /// Gibt an welche Schadenswirkung eine Waffe pro Zeitspanne macht
        /// </summary>
        /// <param name="healthPool">Wieviel Schaden soll ausgeteilt werden</param>
        /// <param name="timespan">Zeitspanne</param>
        /// <param name="weapon">Waffe</param>
        /// <param name="reloadTimeInSeconds">Reloadtime in Sekunden</param>
        /// <returns></returns>
        public double GetDamage(float healthPool, TimeSpan timespan, Weapon weapon, float reloadTimeInSeconds = 2.5f)
        {
            // Dividing the pool by DamageModifier and then by the shot count gives the unmodified
            // per-shot damage needed to deal the whole pool within the span, e.g. pool 1000 with
            // modifier 2 is 500, and over 10 shots gives 50.
            healthPool = healthPool / weapon.DamageModifier;
            var shotsFired = GetShotsFiredWithinTimeSpan(weapon, timespan, reloadTimeInSeconds);

            if (shotsFired <= 0)
            {
                // When no shot fits in the span the pool is spread over one click's shots instead,
                // with ShotCount 0 counting as 1.
                return healthPool / (weapon.ShotCount == 0 ? 1 : weapon.ShotCount);
            }

            return healthPool / shotsFired;
        }

        public TimeSpan GetTimeToReachDamage(int weaponIdentifier, int ammoShotOrDamageId, float damage, float reloadTime = 2.5f)
        {
            var weaponDef = GetWeapon(weaponIdentifier);
            return GetTimeToReachDamage(weaponDef, ammoShotOrDamageId, damage, reloadTime);
        }

        private DetailedDamageInformation GetInstantDamage(DetailedDamageInformation detailedDamage, Weapon weaponDefinition, IIxsarixDefinition ammoOrDamageDefinition)
        {
            // Ammo and Shot records are followed to their Damage record; a null or unmatched input
            // ends in the exception below.
            var damageDefinition = GetDamageDefinition(ammoOrDamageDefinition);

            if (damageDefinition == null)
            {
                throw new InvalidOperationException("Can't retrieve damage information");
            }

            // Without a caller-supplied breakdown a new one is used, so the caller only sees the
            // entries when it passes its own instance.
            if (detailedDamage == null)
                detailedDamage = new DetailedDamageInformation();


            // All four instant slots are added whatever their values, each scaled by the weapon's
            // DamageModifier.
            detailedDamage.AddInstant((DamageTarget)damageDefinition.InstantDamageTarget1, (damageDefinition.InstantDamageValue1) * weaponDefinition.DamageModifier);
            detailedDamage.AddInstant((DamageTarget)damageDefinition.InstantDamageTarget2, (damageDefinition.InstantDamageValue2) * weaponDefinition.DamageModifier);
            detailedDamage.AddInstant((DamageTarget)damageDefinition.InstantDamageTarget3, (damageDefinition.InstantDamageValue3) * weaponDefinition.DamageModifier);
            detailedDamage.AddInstant((DamageTarget)damageDefinition.InstantDamageTarget4, (damageDefinition.InstantDamageValue4) * weaponDefinition.DamageModifier);

            return detailedDamage;
        }

        private Weapon GetWeapon(int weaponIdentifier)
        {
            // Inactive weapons are skipped, so they can never be found by id.
            return _weaponDefinitions.Where(entry => entry.Identifier == weaponIdentifier && entry.IsActive).FirstOrDefault();
        }

        /// <summary>
        /// A negative time gives an estimated total over each slot's duration; zero or a positive
        /// time adds one entry per counted tick for every slot still running.
        /// </summary>
        private DetailedDamageInformation GetDotDamage(DetailedDamageInformation detailedDamage, Weapon weaponDefinition, IIxsarixDefinition ammoOrDamageDefinition, float time = -1f)
        {
            var damageDefinition = GetDamageDefinition(ammoOrDamageDefinition);

            if (damageDefinition == null)
            {
                throw new InvalidOperationException("Can't retrieve damage information");
            }

            if (detailedDamage == null)
                detailedDamage = new DetailedDamageInformation();

            // The time is halved and then reduced by one when above 1, and the tick branch below
            // reduces it by one more when still above 1. E.g. 8 becomes 4, then 3, then 2, giving
            // ticks 0 and 1; 6 becomes 3, 2, then 1, giving one tick; 1 becomes 0.5, which still
            // gives one tick; 0 gives no ticks and so no over-time damage.
            if (time > 0)
            {
                time = time / 2.0f;

                if (time > 1)
                    time--;
            }

            if (time < 0)
            {
                // GetTarget picks the target from the over-time type code, not from an instant
                // slot of this definition.
                var dtarget = GetTarget(damageDefinition.DamageOverTimeType1);
                // Durations above 2 lose 2 before halving, e.g. duration 10, value 5 and modifier
                // 1.5 give (8 / 2) * 5 * 1.5 = 30, while duration 2 gives one value times the
                // modifier. The final argument is always 2 in this branch.
                detailedDamage.AddOverTime(dtarget, ((damageDefinition.DamageOverTimeDuration1 > 2f ? damageDefinition.DamageOverTimeDuration1 - 2f : damageDefinition.DamageOverTimeDuration1) / 2f) * damageDefinition.DamageOverTimeValue1 * weaponDefinition.DamageModifier, (PlayerTempEffectIdentifiers)damageDefinition.DamageOverTimeType1, 2);

                dtarget = GetTarget(damageDefinition.DamageOverTimeType2);
                detailedDamage.AddOverTime(dtarget, ((damageDefinition.DamageOverTimeDuration2 > 2f ? damageDefinition.DamageOverTimeDuration2 - 2f : damageDefinition.DamageOverTimeDuration2) / 2f) * damageDefinition.DamageOverTimeValue2 * weaponDefinition.DamageModifier, (PlayerTempEffectIdentifiers)damageDefinition.DamageOverTimeType2, 2);

                dtarget = GetTarget(damageDefinition.DamageOverTimeType3);
                detailedDamage.AddOverTime(dtarget, ((damageDefinition.DamageOverTimeDuration3 > 2f ? damageDefinition.DamageOverTimeDuration3 - 2f : damageDefinition.DamageOverTimeDuration3) / 2f) * damageDefinition.DamageOverTimeValue3 * weaponDefinition.DamageModifier, (PlayerTempEffectIdentifiers)damageDefinition.DamageOverTimeType3, 2);

                dtarget = GetTarget(damageDefinition.DamageOverTimeType4);
                detailedDamage.AddOverTime(dtarget, ((damageDefinition.DamageOverTimeDuration4 > 2f ? damageDefinition.DamageOverTimeDuration4 - 2f : damageDefinition.DamageOverTimeDuration4) / 2f) * damageDefinition.DamageOverTimeValue4 * weaponDefinition.DamageModifier, (PlayerTempEffectIdentifiers)damageDefinition.DamageOverTimeType4, 2);
            }
            else
            {
                if (time > 1)
                    time--;
                // Each tick i adds one value times the modifier for every slot whose duration is
                // greater than i, passing i * 2 as the final argument.
                for (int i = 0; i < time; i++)
                {
                    if (damageDefinition.DamageOverTimeDuration1 > i)
                        detailedDamage.AddOverTime(GetTarget(damageDefinition.DamageOverTimeType1), damageDefinition.DamageOverTimeValue1 * weaponDefinition.DamageModifier, (PlayerTempEffectIdentifiers)damageDefinition.DamageOverTimeType1, i * 2);

                    if (damageDefinition.DamageOverTimeDuration2 > i)
                        detailedDamage.AddOverTime(GetTarget(damageDefinition.DamageOverTimeType2), damageDefinition.DamageOverTimeValue2 * weaponDefinition.DamageModifier, (PlayerTempEffectIdentifiers)damageDefinition.DamageOverTimeType2, i * 2);

                    if (damageDefinition.DamageOverTimeDuration3 > i)
                        detailedDamage.AddOverTime(GetTarget(damageDefinition.DamageOverTimeType3), damageDefinition.DamageOverTimeValue3 * weaponDefinition.DamageModifier, (PlayerTempEffectIdentifiers)damageDefinition.DamageOverTimeType3, i * 2);

                    if (damageDefinition.DamageOverTimeDuration4 > i)
                        detailedDamage.AddOverTime(GetTarget(damageDefinition.DamageOverTimeType4), damageDefinition.DamageOverTimeValue4 * weaponDefinition.DamageModifier, (PlayerTempEffectIdentifiers)damageDefinition.DamageOverTimeType4, i * 2);
                }
            }

            return detailedDamage;
        }

        /// <summary>
        /// Maps each listed over-time type code to the first instant target of one fixed Damage
        /// record; a code not listed gives DamageTarget.Switcher, and a fixed record missing from
        /// the list makes the lookup return null and the property read fail.
        /// </summary>
        private DamageTarget GetTarget(int damageOverTimeType)
        {
            switch (damageOverTimeType)
            {
                case 4006:
                    return (DamageTarget)this.GetDamageDefinition(1701).InstantDamageTarget1;
                case 4001:
                    return (DamageTarget)this.GetDamageDefinition(1700).InstantDamageTarget1;
                case 4019:
                    return (DamageTarget)this.GetDamageDefinition(1702).InstantDamageTarget1;
                case 4007:
                    return (DamageTarget)this.GetDamageDefinition(1703).InstantDamageTarget1;
                case 4018:
                    return (DamageTarget)this.GetDamageDefinition(1704).InstantDamageTarget1;
                case 4004:
                    return (DamageTarget)this.GetDamageDefinition(1750).InstantDamageTarget1;
                case 4008:
                    return (DamageTarget)this.GetDamageDefinition(1751).InstantDamageTarget1;
                case 4009:
                    return (DamageTarget)this.GetDamageDefinition(1752).InstantDamageTarget1;
                case 4013:
                    return (DamageTarget)this.GetDamageDefinition(1753).InstantDamageTarget1;
                case 4021:
                    return (DamageTarget)this.GetDamageDefinition(1754).InstantDamageTarget1;
                case 4022:
                    return (DamageTarget)this.GetDamageDefinition(1755).InstantDamageTarget1;
                case 4011:
                    return (DamageTarget)this.GetDamageDefinition(1756).InstantDamageTarget1;
                case 4016:
                    return (DamageTarget)this.GetDamageDefinition(1891).InstantDamageTarget1;
                case 4017:
                    return (DamageTarget)this.GetDamageDefinition(1851).InstantDamageTarget1;
                case 4015:
                    return (DamageTarget)this.GetDamageDefinition(1841).InstantDamageTarget1;
                case 4037:
                    return (DamageTarget)this.GetDamageDefinition(2250).InstantDamageTarget1;
                default:
                    return DamageTarget.Switcher;
            }
        }

        /// <summary>
        /// Compares exact runtime types, so an instance of a type derived from Damage, Ammo or Shot
        /// is not matched and yields null, as does a null input.
        /// </summary>
        public Damage GetDamageDefinition(IIxsarixDefinition ammoOrDamageDefinition)
        {
            if (ammoOrDamageDefinition == null)
                return null;

            if (ammoOrDamageDefinition.GetType() == typeof(Damage))
            {
                return (Damage)ammoOrDamageDefinition;
            }
            if (ammoOrDamageDefinition.GetType() == typeof(Ammo))
            {
                // Ammo and Shot only point at a Damage record through DamageId, so an unmatched
                // DamageId also yields null.
                return _damageDefinitions.Where(entry => entry.Identifier == ((Ammo)ammoOrDamageDefinition).DamageId).FirstOrDefault();
            }
            if (ammoOrDamageDefinition.GetType() == typeof(Shot))
            {
                return _damageDefinitions.Where(entry => entry.Identifier == ((Shot)ammoOrDamageDefinition).DamageId).FirstOrDefault();
            }

            return null;
        }

        [Obsolete("Not needed anymore - Try use GetWeaponsOfFamily of the WeaponServce instead")]
        public List<Weapon> GetSimilarWeapons(Weapon weapon)
        {
            // Uses the weapon's first ammo slot as the id to match.
            return GetSimilarWeapons(weapon, weapon.AmmoId01);
        }

        [Obsolete("Not needed anymore - Try use GetWeaponsOfFamily of the WeaponServce instead")]
        public List<Weapon> GetSimilarWeapons(Weapon weapon, int ammoShotOrDamageId)
        {
            // Keeps active weapons of the same WeaponType and FpsModelId that carry the id in any
            // of their eight ammo slots, excluding WeaponType 32, WeaponLevel 128 or above and
            // names starting with NPC, sorted by ascending WeaponLevel; the given weapon itself is
            // included when it passes these filters.
            return _weaponDefinitions.Where(entry => entry.WeaponType == weapon.WeaponType && entry.FpsModelId == weapon.FpsModelId && (entry.AmmoId01 == ammoShotOrDamageId || entry.AmmoId02 == ammoShotOrDamageId || entry.AmmoId03 == ammoShotOrDamageId || entry.AmmoId04 == ammoShotOrDamageId || entry.AmmoId05 == ammoShotOrDamageId || entry.AmmoId06 == ammoShotOrDamageId || entry.AmmoId07 == ammoShotOrDamageId || entry.AmmoId08 == ammoShotOrDamageId) && entry.WeaponType != 32 && entry.IsActive && entry.WeaponLevel < 128 && !entry.Name.StartsWith("NPC")).OrderBy(x => x.WeaponLevel).ToList();
        }

        public float GetTotalDamagePerTimeSpan(Weapon weapon, int ammoDamageOrShotId, TimeSpan timespan, float reloadTimeInSeconds = 2.5f)
        {
            // The shot count is in single shots, so it is multiplied by per-shot damage; the
            // default time of -1 makes the over-time part the estimated total.
            var shotsFired = GetShotsFiredWithinTimeSpan(weapon, timespan, reloadTimeInSeconds);
            return GetTotalDamagePerShot(weapon, ammoDamageOrShotId) * shotsFired;
        }

        public float GetShotsFiredWithinTimeSpan(Weapon weapon, TimeSpan timespan, float reloadTimeInSeconds = 2.5f)
        {
            var clipsUsed = GetClipsUsedWithinTimeSpan(weapon, timespan, reloadTimeInSeconds);

            // Reload time for the clips used is taken off the span before it is divided by the
            // time per click, e.g. 10 seconds with no clip, ShotTime 0.2 and ShotGap 0.3 gives 20
            // clicks, and ShotCount 3 then gives 60 shots.
            var clicksFired = (timespan.TotalSeconds - (clipsUsed * reloadTimeInSeconds)) / (weapon.ShotTime + weapon.ShotGap);

            var shotCount = weapon.ShotCount <= 0 ? 1 : weapon.ShotCount;

            // ShotCount 0 or below counts as one shot, and the result is rounded up so a started
            // click counts whole.
            return (float)Math.Ceiling(clicksFired * shotCount);
        }

        public float GetClipsUsedWithinTimeSpan(Weapon weapon, TimeSpan timespan, float reloadTimeInSeconds = 2.5f)
        {
            double seconds = timespan.TotalSeconds;

            // A weapon counts as clip-fed only when both ClipSize and AmmoUse are non-zero;
            // otherwise no reloads are counted.
            bool hasClip = weapon.ClipSize != 0 && weapon.AmmoUse != 0;

            if (hasClip)
            {
                // If one full clip takes at least the whole span, no clip is counted as used.
                if (((weapon.ClipSize / weapon.AmmoUse) * (weapon.ShotTime + weapon.ShotGap)) >= seconds)
                    return 0;

                var clicksPerClip = weapon.ClipSize / weapon.AmmoUse;

                var timePerClick = weapon.ShotTime + weapon.ShotGap;

                var timePerClip = clicksPerClip * timePerClick;

                float clips = 0;
                // Past the check above the first clip always ends inside the span and counts as
                // one; if the following reload does not fit, only that clip is counted.
                if (timePerClip < seconds)
                    clips = 1;
                if (timePerClip + reloadTimeInSeconds > seconds)
                    return clips;

                // Time left after the first clip and its reload, e.g. ClipSize 30, AmmoUse 1,
                // ShotTime 0.1 and ShotGap 0 give 3 seconds per clip, so a 10 second span with a
                // 2.5 second reload leaves 4.5 seconds.
                var secondsLeft = seconds - timePerClip;

                secondsLeft -= reloadTimeInSeconds;

                int clicksInClip = 0;
                var clicks = clips;

                // The cast avoids integer division, so each click adds the fraction of a clip it
                // uses, e.g. 1 / 30, and the result can be a fractional clip count.
                var amountPerClip = (float)weapon.AmmoUse / weapon.ClipSize;

                // Each step consumes one click's time. After every clicksPerClip steps a reload is
                // also deducted, and the method stops when the remaining time cannot cover it.
                while (secondsLeft >= 0)
                {
                    // The loop runs while any time is left before the step, so a click that starts
                    // with time left is counted even if it ends past the span. In the example
                    // above, 30 clicks use 3 of the remaining 4.5 seconds, reaching 2 clips with
                    // 1.5 seconds left, which is less than the 2.5 second reload, so 2 is
                    // returned.
                    secondsLeft -= timePerClick;
                    clicks = clicks + amountPerClip;
                    clicksInClip++;
                    if (clicksInClip >= clicksPerClip)
                    {
                        if (secondsLeft < reloadTimeInSeconds)
                            return clicks;
                        secondsLeft -= reloadTimeInSeconds;
                        clicksInClip = 0;
                    }
                }

                return clicks;
            }
            return 0;
        }

        public static int GetClicksPerClip(Weapon weapon)
        {
            // Zero on either side counts as 1, and the integer division truncates, e.g. ClipSize
            // 30 and AmmoUse 4 give 7 clicks, and ClipSize 0 with AmmoUse 0 gives 1.
            return (weapon.ClipSize == 0 ? 1 : weapon.ClipSize) / (weapon.AmmoUse == 0 ? 1 : weapon.AmmoUse);
        }

        public TimeSpan GetTimeToReachDamage(Weapon weaponDefinition, int ammoShotOrDamageId, float damage, float reloadTime = 2.5f)
        {
            var ammoUse = weaponDefinition.AmmoUse;
            // A zero clip size with positive ammo use counts as 1.
            var clipSize = weaponDefinition.ClipSize == 0 && ammoUse > 0 ? 1 : weaponDefinition.ClipSize;
            var shots = weaponDefinition.ShotCount <= 0 ? 1 : weaponDefinition.ShotCount;
            var shotTime = weaponDefinition.ShotTime;
            var shotPause = weaponDefinition.ShotGap;

            // Per-shot damage includes the estimated total over-time damage from the default time
            // of -1.
            var damagePerShot = GetTotalDamagePerShot(weaponDefinition, ammoShotOrDamageId);

            float waitTimes = 0f;
            var damagePerClick = damagePerShot * shots;

            var timePerClick = shotTime + shotPause;

            int burstPerClip = 0;
            if (ammoUse == 0)
            {
                //only one clip
                burstPerClip = 1;
            }
            else
            {
                // Integer division, so a clip smaller than AmmoUse gives 0 bursts, which makes the
                // reload count infinite below and the result TimeSpan.MaxValue.
                burstPerClip = clipSize / ammoUse;
            }

            // Fractional clicks are kept, so the firing time is not rounded to whole clicks.
            var clicksNeededToReachDamage = damage / damagePerClick;

            if (ammoUse == 0)
            {
                waitTimes = 0;
            }
            else
            {
                // The rounded-up click count is divided by bursts per clip without further
                // rounding, e.g. 10 clicks with 5 bursts per clip give 2 reloads, and 11 clicks
                // give 2.2.
                waitTimes = (float)(Math.Ceiling(clicksNeededToReachDamage) / burstPerClip);
            }

            var timeNeededPerClick = clicksNeededToReachDamage * timePerClick;
            var timeNeededForReloads = waitTimes * reloadTime;

            // E.g. 300 damage at 10 per shot with ShotCount 3 needs 10 clicks; with ShotTime 0.2
            // and ShotGap 0.3 that is 5 seconds, plus 2 reloads of 2.5 seconds, for 10 seconds in
            // all.
            float time = timeNeededPerClick + timeNeededForReloads;

            // An infinite time, e.g. from zero damage per click or zero bursts per clip, is
            // returned as TimeSpan.MaxValue, since TimeSpan.FromSeconds throws an
            // OverflowException for infinity.
            if (float.IsInfinity(time))
                return TimeSpan.MaxValue;

            return TimeSpan.FromSeconds(time);
        }
    }
}

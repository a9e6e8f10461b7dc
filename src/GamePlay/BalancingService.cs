/*
 * Balances weapon data by rewriting weapon, ammo, damage, shot, family, item and item-mod
 * definition lists in memory, then writing them back. The lists are loaded from a source virtual
 * file system or passed in as lists. They are handed to DamageCalculationService, WeaponService
 * and ItemModService, which do the lookups and edits. DoAutoBalancing runs a fixed sequence: map
 * enabled rule sets to families, split damage shared across families, report and reject duplicate
 * identifiers, tune each family's highest weapon, then scale the family's other weapons from it.
 * Persist validates, sorts and rebuilds every table into a file system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Contracts;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Maps;
using Ixsarix.Pegasus.Data.Enums;
using Ixsarix.Pegasus.Data.Extensions;
using Ixsarix.Pegasus.Game.DamageSystem;
using Ixsarix.Pegasus.Game.WeaponSystem;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using Ixsarix.Pegasus.Media.ItemImages;

namespace Ixsarix.Pegasus.Game.GamePlay
{
    public class BalancingService : IBalancingService
    {
        /// <summary>
        /// Tables are read from here in LoadFromVfs, and item images are extracted from here.
        /// </summary>
        private readonly IVirtualFileSystem _sourceVirtualFileSystem;
        /// <summary>
        /// The parameterless Persist writes here; the one-argument constructor sets it to the
        /// source, so persisting overwrites the tables that were read.
        /// </summary>
        private readonly IVirtualFileSystem _targetVirtualFileSystem;
        /// <summary>
        /// Each database object both reads its table (Get, in LoadFromVfs) and writes it (Build, in
        /// Persist); all are created by Initialize.
        /// </summary>
        private DefinitionDatabase<WeaponMap, Weapon> _weaponDefinitionDatabase;
        private DefinitionDatabase<AmmoMap, Ammo> _ammoDefinitionDatabase;
        private DefinitionDatabase<DamageMap, Damage> _damageDefinitionDatabase;
        private DefinitionDatabase<ShotMap, Shot> _shotDefinitionDatabase;
        private DefinitionDatabase<WeaponFamilyMap, WeaponFamily> _weaponFamilyDefinitionDatabase;
        /// <summary>
        /// The working copies every balancing step mutates; LoadFromVfs or the list constructor
        /// fills them, and Persist replaces each with an identifier-sorted list.
        /// </summary>
        private List<Weapon> _weaponDefinitions;
        private List<Ammo> _ammoDefinitions;
        private List<Damage> _damageDefinitions;
        private List<Shot> _shotDefinitions;
        private List<WeaponFamily> _weaponFamilyDefinitions;
        private DefinitionDatabase<ItemMap, Item> _itemDefinitionDatabase;
        private List<Item> _itemDefinition;
        private DefinitionDatabase<ItemModMap, ItemMod> _itemModDefitinionDatabase;
        private List<ItemMod> _itemModDefinition;

        /// <summary>
        /// The three services are built only after the lists are filled, because their constructors
        /// receive the lists as arguments.
        /// </summary>
        public DamageCalculationService DamageService { get; }
        public WeaponService WeaponService { get; }
        public ItemModService ItemModService { get; }

        public BalancingService(IVirtualFileSystem sourceVirtualFileSystem)
        {
            _sourceVirtualFileSystem = sourceVirtualFileSystem;
            _targetVirtualFileSystem = sourceVirtualFileSystem;
            // Initialize must come first: LoadFromVfs calls Get on the database objects, which are
            // null until Initialize creates them.
            Initialize();
            LoadFromVfs();

            DamageService = new DamageCalculationService(_weaponDefinitions, _ammoDefinitions, _damageDefinitions, _shotDefinitions, _weaponFamilyDefinitions);
            // Item images are always extracted from the source file system, even in the
            // two-file-system overload.
            WeaponService = new WeaponService(_itemDefinition, _weaponDefinitions, _ammoDefinitions, _damageDefinitions, _shotDefinitions, _weaponFamilyDefinitions, _itemModDefinition, new ItemImageExtractionService(_sourceVirtualFileSystem));
            ItemModService = new ItemModService(_weaponDefinitions, _ammoDefinitions, _itemModDefinition, _itemDefinition);
        }

        /// <summary>
        /// Same as the one-argument constructor, except that Persist() writes to a separate target.
        /// </summary>
        public BalancingService(IVirtualFileSystem sourceVirtualFileSystem, IVirtualFileSystem targetVirtualFileSystem)
        {
            _sourceVirtualFileSystem = sourceVirtualFileSystem;
            _targetVirtualFileSystem = targetVirtualFileSystem;
            Initialize();
            LoadFromVfs();

            DamageService = new DamageCalculationService(_weaponDefinitions, _ammoDefinitions, _damageDefinitions, _shotDefinitions, _weaponFamilyDefinitions);
            WeaponService = new WeaponService(_itemDefinition, _weaponDefinitions, _ammoDefinitions, _damageDefinitions, _shotDefinitions, _weaponFamilyDefinitions, _itemModDefinition, new ItemImageExtractionService(_sourceVirtualFileSystem));
            ItemModService = new ItemModService(_weaponDefinitions, _ammoDefinitions, _itemModDefinition, _itemDefinition);
        }

        /// <summary>
        /// This overload never calls LoadFromVfs, so Persist writes only these lists.
        /// </summary>
        public BalancingService(List<Item> itemDefinitons, List<Weapon> weaponDefinitions, List<Ammo> ammoDefinitions, List<Damage> damageDefinitions, List<Shot> shotDefinitions, List<WeaponFamily> weaponFamilyDefinitions, List<ItemMod> itemModDefinition, IItemImageExtractionService itemImageExtractionService = null)
        {
            // The database objects are still needed here because Persist(IVirtualFileSystem) uses
            // them to Build tables. Neither file-system field is set in this overload.
            Initialize();
            _weaponDefinitions = weaponDefinitions;
            _ammoDefinitions = ammoDefinitions;
            _damageDefinitions = damageDefinitions;
            _shotDefinitions = shotDefinitions;
            _weaponFamilyDefinitions = weaponFamilyDefinitions;
            _itemDefinition = itemDefinitons;
            _itemModDefinition = itemModDefinition;

            DamageService = new DamageCalculationService(_weaponDefinitions, _ammoDefinitions, _damageDefinitions, _shotDefinitions, _weaponFamilyDefinitions);
            // The image extraction service is passed through as given and may be null by default.
            WeaponService = new WeaponService(_itemDefinition, _weaponDefinitions, _ammoDefinitions, _damageDefinitions, _shotDefinitions, _weaponFamilyDefinitions, _itemModDefinition, itemImageExtractionService);
            ItemModService = new ItemModService(_weaponDefinitions, _ammoDefinitions, _itemModDefinition, _itemDefinition);
        }

        /// <summary>
        /// Only creates empty database objects; no data is read until LoadFromVfs.
        /// </summary>
        private void Initialize()
        {
            _weaponDefinitionDatabase = new DefinitionDatabase<WeaponMap, Weapon>();
            _ammoDefinitionDatabase = new DefinitionDatabase<AmmoMap, Ammo>();
            _damageDefinitionDatabase = new DefinitionDatabase<DamageMap, Damage>();
            _shotDefinitionDatabase = new DefinitionDatabase<ShotMap, Shot>();
            _itemDefinitionDatabase = new DefinitionDatabase<ItemMap, Item>();
            _weaponFamilyDefinitionDatabase = new DefinitionDatabase<WeaponFamilyMap, WeaponFamily>();
            _itemModDefitinionDatabase = new DefinitionDatabase<ItemModMap, ItemMod>();
        }

        /// <summary>
        /// Each table is materialized with ToList so later steps can add entries (such as new
        /// shots) and edit them in place. Load order does not matter because no table depends on
        /// another here.
        /// </summary>
        private void LoadFromVfs()
        {
            _shotDefinitions = _shotDefinitionDatabase.Get(_sourceVirtualFileSystem).ToList();
            _weaponDefinitions = _weaponDefinitionDatabase.Get(_sourceVirtualFileSystem).ToList();
            _ammoDefinitions = _ammoDefinitionDatabase.Get(_sourceVirtualFileSystem).ToList();
            _damageDefinitions = _damageDefinitionDatabase.Get(_sourceVirtualFileSystem).ToList();
            _weaponFamilyDefinitions = _weaponFamilyDefinitionDatabase.Get(_sourceVirtualFileSystem).ToList();
            _itemDefinition = _itemDefinitionDatabase.Get(_sourceVirtualFileSystem).ToList();
            _itemModDefinition = _itemModDefitinionDatabase.Get(_sourceVirtualFileSystem).ToList();
        }

        /// <summary>
        /// Runs the whole auto-balancing pass; the steps below must keep this order, since each one
        /// works on the lists as left by the one before.
        /// </summary>
        public void DoAutoBalancing(AutoBalancingRuleSet autoBalancingRuleSet)
        {
            var familyToAutoBalance = new Dictionary<WeaponFamily, WeaponFamilyRuleSet>();
            // Disabled rule sets are ignored. A rule set whose TargetFamilyIdentifier matches no
            // family is dropped without a message.
            foreach (var autoBalancingWeaponFamilyRuleSet in autoBalancingRuleSet.WeaponFamilyRuleSets.Where(x => x.IsEnabled))
            {
                var family = _weaponFamilyDefinitions.FirstOrDefault(x => x.Identifier == autoBalancingWeaponFamilyRuleSet.TargetFamilyIdentifier);
                if (family != null)
                {
                    // Two enabled rule sets targeting the same family identifier resolve to the
                    // same family object, and Dictionary.Add then throws ArgumentException.
                    familyToAutoBalance.Add(family, autoBalancingWeaponFamilyRuleSet);
                }
            }

            // Shared damage is split per family before any damage values are written, so setting
            // one family's damage cannot change another family's weapons. CheckDefinitions prints
            // duplicates before ValidateDefinitions throws on them, so the report appears before
            // the exception.
            ReOrganizeDamagesByFamilies(familyToAutoBalance);
            CheckDefinitions();
            ValidateDefinitions();

            // The highest weapons must be finished first, because BalanceBasedOnHighestWeapons
            // copies their stats to the lower weapons.
            PrepareHighestWeapons(autoBalancingRuleSet, familyToAutoBalance);

            BalanceBasedOnHighestWeapons(autoBalancingRuleSet, familyToAutoBalance);
        }

        /// <summary>
        /// For each family: apply the weapon template to the highest weapon, compute one damage
        /// value, write it into every configured damage slot, optionally attach custom shots, then
        /// log whether the resulting time to kill matches the family's time box.
        /// </summary>
        private void PrepareHighestWeapons(AutoBalancingRuleSet autoBalancingRuleSet, Dictionary<WeaponFamily, WeaponFamilyRuleSet> families)
        {
            foreach (var family in families)
            {
                var highestFamilyWeapon = WeaponService.GetHighestWeaponOf(family.Key, false);
                // A family with no highest weapon gets a warning and no damage changes; the rest
                // of its loop body is skipped.
                if (highestFamilyWeapon == null)
                {
                    Console.ForegroundColor = ConsoleColor.DarkYellow;
                    Console.WriteLine("WARN: '{0}' not found!", family.Key);
                    Console.ResetColor();
                    continue;
                }

                Console.ForegroundColor = ConsoleColor.White;
                Console.WriteLine("*** " + highestFamilyWeapon.Name);
                Console.ResetColor();

                if (family.Value.WeaponTemplate != null)
                {
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("APPLYING WEAPON TEMPLATE FOR {0}", family.Value.FamilyName);
                    Console.ResetColor();

                    // The template's properties are read from the weapon through the same
                    // PropertyInfo. That only works while the weapon is an instance of each
                    // property's declaring type; otherwise GetValue throws.
                    foreach (var propertyInfo in family.Value.WeaponTemplate.GetType().GetProperties())
                    {
                        var existingValue = propertyInfo.GetValue(highestFamilyWeapon, null);
                        var newValue = propertyInfo.GetValue(family.Value.WeaponTemplate, null);

                        // A null template value never overwrites the weapon.
                        if (newValue == null)
                        {
                            continue;
                        }

                        // Equal values are skipped so the change log lists only real changes;
                        // boxed values compare by value, so 1.0f equals 1.0f.
                        if (newValue.Equals(existingValue))
                        {
                            continue;
                        }

                        // Identity, family, level, damage modifier, ammo slot and item links are
                        // kept from the weapon, whatever the template holds.
                        if (!IsPropertyAllowed(propertyInfo))
                        {
                            continue;
                        }

                        // Default values (0, false, blank string) are applied unless
                        // IgnoreNullValues is set. For example, a template Accuracy of 0 leaves
                        // the weapon's accuracy alone with IgnoreNullValues true, and sets it to 0
                        // with false.
                        if (IsDefault(newValue))
                        {
                            if (family.Value.IgnoreNullValues)
                            {
                                continue;
                            }
                        }
                        propertyInfo.SetValue(highestFamilyWeapon, newValue);
                        Console.ForegroundColor = ConsoleColor.DarkCyan;
                        Console.WriteLine("\t '{0}' has changed from '{1}' to '{2}'", propertyInfo.Name, existingValue, newValue);
                        Console.ResetColor();
                    }
                }

                // The highest weapon is reset to full damage before the pool is computed; lower
                // weapons later get a fraction through GetDamageModifierByTechLevel.
                highestFamilyWeapon.DamageModifier = 1.0f;
                // Either the fixed DamagePool from the rule set, or a value derived from
                // HealthPool and the family's time box, with a 2.5 second reload.
                var damage = family.Value.OverrideDamageCalculation
                    ? family.Value.DamagePool
                    : GetDamage(autoBalancingRuleSet.HealthPool, family.Value.TimeBoxToReachHealthPool, highestFamilyWeapon, 2.5f);

                if (family.Value.OverrideDamageCalculation)
                {
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("WARNING! DAMAGE POOL CALCULATION IS DISABLED!");
                    Console.ResetColor();
                }

                Console.ForegroundColor = ConsoleColor.White;
                Console.WriteLine("DamagePool: {0}", damage);
                Console.ResetColor();

                // Damage entries
                foreach (var damageSlotSet in family.Value.DamageSlotSets)
                {
                    // get the ammo id to apply damage pool calculation
                    var ammoIdFromSlot = (int) highestFamilyWeapon.GetType().GetProperty($"AmmoId0{damageSlotSet.SlotId}").GetValue(highestFamilyWeapon, null);
                    // The slot id is spliced into a property name, so slots 1 to 8 read AmmoId01
                    // to AmmoId08. Any other slot id finds no property, and the GetValue call on
                    // the null result throws.
                    var interfaceObject = WeaponService.GetDamageInformation(highestFamilyWeapon, ammoIdFromSlot);

                    // A null result means the slot has no damage entry yet, so one is cloned
                    // before the damage is written.
                    var currentDamage = WeaponService.GetDamageInformation(interfaceObject);
                    if (currentDamage == null)
                    {
                        // The clone is given AmmoId01 rather than this slot's own ammo id,
                        // together with the slot's ammo name and mod prefix.
                        interfaceObject = WeaponService.CloneDamageInfo(
                            highestFamilyWeapon,
                            highestFamilyWeapon.AmmoId01,
                            damageSlotSet.SlotId,
                            GetAmmoNameFromRuleSet(family.Value, damageSlotSet.SlotId),
                            damageSlotSet.ModPrefix,
                            damageSlotSet.SlotId == 1
                        );

                        currentDamage = WeaponService.GetDamageInformation(interfaceObject);
                    }

                    // The damage is written for every slot, even when currentDamage is still null
                    // after cloning.
                    SetWeaponShotDamage(highestFamilyWeapon, damageSlotSet, damage);

                    if (currentDamage != null)
                    {
                        // The slot's HitEffect enum value is stored as its integer in GfxType.
                        currentDamage.GfxType = (int)damageSlotSet.HitEffect;
                    }

                    // If custom shot is used, clone the shot and modify the parameters etc.
                    // This assumes that the user either wants to have custom shots everywhere or not, because
                    // every ammo will get a custom shot in it's ShotId
                    if (damageSlotSet.CustomShotTemplate != null && damageSlotSet.IsCustomShot)
                    {
                        Console.ForegroundColor = ConsoleColor.Yellow;
                        Console.WriteLine("APPLYING CUSTOM SHOT TEMPLATE FOR {0}", family.Value.FamilyName);
                        Console.ResetColor();

                        // The damage holder may be an Ammo, a Shot, or another type; only Ammo and
                        // Shot receive the custom shot template.
                        var ammo = interfaceObject as Ammo;
                        var shot = interfaceObject as Shot;
                        if (ammo != null)
                        {
                            // we must set the shot type to explosive otherwise the shot template won't
                            // have an effect on anything, hence the user has to set it to the shot table (SHOT.DAT)
                            ammo.ShotType = (int)AmmoShotType.Custom;
                            // An active shot already referenced by the ammo is reused. A missing
                            // shot, or one with identifier 0, is replaced by a new entry from
                            // Create that is appended to the shot list.
                            var desiredShot = _shotDefinitions.FirstOrDefault(x => x.Identifier == ammo.ShotId && x.IsActive);
                            if (desiredShot == null || desiredShot.Identifier == 0)
                            {
                                desiredShot = _shotDefinitions.Create();
                                _shotDefinitions.Add(desiredShot);
                            }
                            // The shot is pointed at the ammo's damage entry so both refer to the
                            // same damage.
                            desiredShot.DamageId = ammo.DamageId;
                            CopyShotData(desiredShot, damageSlotSet);

                            // But set the ID again so that it will use the same ID
                            ammo.ShotId = desiredShot.Identifier;
                        }

                        if (shot != null)
                        {
                            // When the holder is itself a shot, only the template fields are
                            // copied; its DamageId is left as is.
                            CopyShotData(shot, damageSlotSet);
                        }
                    }
                }

                // Check Balance
                var ttk = DamageService.GetTimeToReachDamage(highestFamilyWeapon, highestFamilyWeapon.AmmoId01, autoBalancingRuleSet.HealthPool);
                // The time to kill is measured with slot 1's ammo against HealthPool, so other
                // slots do not affect the match check below.
                Console.WriteLine("Given Timespan:                      " + GetTimeSpanString(family.Value.TimeBoxToReachHealthPool));
                Console.WriteLine("Result Timespan:                     " + GetTimeSpanString(ttk));

                // Ignore Milliseconds
                var ttkSeconds = Math.Floor(ttk.TotalSeconds);
                // Compares whole seconds. Example: a target of 5s gives bounds of 4s (4.5s) and 5s
                // (5.5s), so a result of 4s or 5s matches.
                if (ttkSeconds >= Math.Floor(family.Value.TimeBoxToReachHealthPool.Add(TimeSpan.FromMilliseconds(-500)).TotalSeconds) &&
                    Math.Floor(family.Value.TimeBoxToReachHealthPool.Add(TimeSpan.FromMilliseconds(500)).TotalSeconds) >= ttkSeconds)
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine("Matching");
                }
                else
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Not Matching");
                }

                Console.ResetColor();
                Console.ForegroundColor = ConsoleColor.Cyan;
                // The logged value is the per-projectile pool set on every slot, not the
                // time-to-kill result.
                Console.WriteLine("Weapon: {0} Calculated Damage (projectile / hit): {1}", highestFamilyWeapon.Name, damage);
                Console.ResetColor();
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Copies exactly seven fields from the slot's CustomShotTemplate; DamageId and all other
        /// shot fields stay untouched. Callers must ensure CustomShotTemplate is non-null.
        /// </summary>
        private static void CopyShotData(Shot shot, DamageSlot damageSlotSet)
        {
            shot.CustomType = damageSlotSet.CustomShotTemplate.CustomType;
            shot.FrameFx = damageSlotSet.CustomShotTemplate.FrameFx;
            shot.HitFx = damageSlotSet.CustomShotTemplate.HitFx;
            shot.HitSound = damageSlotSet.CustomShotTemplate.HitSound;
            shot.Mass = damageSlotSet.CustomShotTemplate.Mass;
            shot.Radius = damageSlotSet.CustomShotTemplate.Radius;
            shot.Speed = damageSlotSet.CustomShotTemplate.Speed;
        }

        /// <summary>
        /// Returns true when the property is not in the protected list; the match ignores case, so
        /// "ammoid01" is also protected. The array is rebuilt on each call.
        /// </summary>
        private bool IsPropertyAllowed(System.Reflection.PropertyInfo propertyInfo)
        {
            return new[]
            {
                "Identifier",
                "IsActive",
                "Comments",
                "Family",
                "WeaponLevel",
                "DamageModifier",
                "AmmoId01",
                "AmmoId02",
                "AmmoId03",
                "AmmoId04",
                "AmmoId05",
                "AmmoId06",
                "AmmoId07",
                "AmmoId08",
                "ItemId",
                "AmmoIndex"
            }.All(x => x.ToLower() != propertyInfo.Name.ToLower());
        }

        /// <summary>
        /// Decides what counts as empty for a template value. Blank or whitespace strings count;
        /// value types count when they equal a fresh default instance (0, 0.0f, false, or the enum
        /// member valued 0).
        /// </summary>
        private bool IsDefault(object newValue)
        {
            if (newValue is string)
            {
                return string.IsNullOrWhiteSpace((string) newValue);
            }

            if (newValue is ValueType)
            {
                var valueType = newValue.GetType();
                var val = Activator.CreateInstance(valueType);
                return val.Equals(newValue);
            }

            // Other reference types count only when null, which the caller has already skipped.
            return newValue == null;
        }

        /// <summary>
        /// Sets the weapon's damage inside the shot information instead of the damage id, so that users can edit shot information
        /// and damage info will be reset properly everytime the balancing will occur
        /// </summary>
        /// <param name="weapon">the desired weapon</param>
        private void SetWeaponShotDamage(Weapon weapon, DamageSlot damageSlotConfiguration, double damage)
        {
            // Delegates to the WeaponService overload that takes a whole DamageSlot rather than an
            // id.
            WeaponService.SetWeaponShotDamage(weapon, damageSlotConfiguration, damage);
        }

        /// <summary>
        /// Pure delegation; the reload time defaults to 2.5 seconds here as in
        /// PrepareHighestWeapons.
        /// </summary>
        public double GetDamage(float healthpool, TimeSpan timespan, Weapon weapon, float reloadTimeInSeconds = 2.5f)
        {
            return DamageService.GetDamage(healthpool, timespan, weapon, reloadTimeInSeconds);
        }

        /// <summary>
        /// Scales linearly from 0 to max across highestTechLevel and clamps only from below. With
        /// max 1 and highest 120, a level of 60 gives 0.5; 6 gives 0.05, raised to 0.1; 130 gives
        /// about 1.083, since there is no upper clamp.
        /// </summary>
        public float GetDamageModifierByTechLevel(float techLevel, int highestTechLevel = 120, float min = 0.1f, float max = 1.0f)
        {
            var factor = max / highestTechLevel;
            var calcModifier = techLevel * factor;
            return calcModifier < min ? min : calcModifier;
        }

        /// <summary>
        /// Iterates over every highest weapon WeaponService reports, not only those of families in
        /// the rule set. Inactive weapons and weapons without a rule set are not balanced.
        /// </summary>
        public void BalanceBasedOnHighestWeapons(AutoBalancingRuleSet autoBalancingRuleSet, Dictionary<WeaponFamily, WeaponFamilyRuleSet> families)
        {
            Console.WriteLine("Calculation based on health pool of {0}hp", autoBalancingRuleSet.HealthPool);
            Console.WriteLine();

            foreach (var weapon in GetHighestWeapons())
            {
                // ignore in-active weapons
                if (weapon.IsActive)
                {
                    // FirstOrDefault on the dictionary yields a default pair with a null Key when
                    // nothing matches, which is how a missing rule set is detected.
                    var ruleSet = families.FirstOrDefault(x => x.Key.Identifier == weapon.Family);
                    if (ruleSet.Key == null)
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("NO RULESET FOUND: W:{0} F:{1}", weapon.Name, weapon.Family);
                        Console.ResetColor();
                        continue;
                    }

                    Console.WriteLine();
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("***** {0} *******", ruleSet.Key.Name);
                    Console.ResetColor();

                    var ttk = DamageService.GetTimeToReachDamage(weapon, weapon.AmmoId01, autoBalancingRuleSet.HealthPool);
                    var damagePerProjectile = DamageService.GetTotalDamagePerShot(weapon, weapon.AmmoId01);
                    var damagePerClick = DamageService.GetTotalDamagePerClick(weapon, weapon.AmmoId01);
                    Console.WriteLine();
                    Console.ForegroundColor = ConsoleColor.White;
                    Console.WriteLine("- {0} - TTK: {1} Damage Per Projectile / Hit: {2} Damage Per Click: {3} ShotGap: {4}",
                        weapon.Name, GetTimeSpanString(ttk), damagePerProjectile, damagePerClick, weapon.ShotGap);
                    Console.ResetColor();

                    // TimeSpan.MaxValue is treated as "no time computed"; balancing of the family
                    // still continues after the warning.
                    if (ttk == TimeSpan.MaxValue)
                    {
                        Console.ForegroundColor = ConsoleColor.Yellow;
                        Console.WriteLine("WARNING! IT SEEMS THE TIMESPAN WASN'T CALCULATED CORRECTLY - PLEASE MAKE SURE THAT WEAPON DOES SOME DAMAGE");
                        Console.ResetColor();
                    }

                    // The level offset is fixed at 1.0, and a ShotGapTechLevelModifier of 0 falls
                    // back to 1.737 per level.
                    Balance(weapon, autoBalancingRuleSet.HealthPool, 1.0f, ruleSet.Value.ShotGapTechLevelModifier == 0.0f ? 1.737f : ruleSet.Value.ShotGapTechLevelModifier,
                        ruleSet.Value.ScaleStamina, ruleSet.Value.ScalePsiUse, ruleSet.Value.ScaleShotGap);
                }
            }
        }

        /// <summary>
        /// Copies firing stats from the highest weapon to every other active weapon in its family,
        /// highest level first. It optionally scales stamina, psi use and shot gap by level, then
        /// sets each weapon's damage modifier and logs the resulting time to kill.
        /// </summary>
        private void Balance(Weapon highesAvailableWeaponOfType, int health, float weaponLevelOverride = 10.0f, float perTechLevelModifier = 1.737f,
            bool scaleStaminaUse = false, bool scalePsiUse = false, bool scaleShotGap = true)
        {
            foreach (var weapon in WeaponService.GetWeaponsOfFamily(_weaponFamilyDefinitions.FirstOrDefault(x => x.Identifier == highesAvailableWeaponOfType.Family))
                .Where(x => x.IsActive && x.Identifier != highesAvailableWeaponOfType.Identifier)
                .OrderByDescending(x => x.WeaponLevel).ToList())
            {
                weapon.ShotCount = highesAvailableWeaponOfType.ShotCount;
                weapon.ShotTime = highesAvailableWeaponOfType.ShotTime;
                weapon.AmmoUse = highesAvailableWeaponOfType.AmmoUse;
                // PsiUse is copied unconditionally here and only overwritten below when
                // scalePsiUse is set.
                weapon.PsiUse = highesAvailableWeaponOfType.PsiUse;
                weapon.ClipSize = highesAvailableWeaponOfType.ClipSize;
                weapon.ShotGap = highesAvailableWeaponOfType.ShotGap;
                weapon.Accuracy = highesAvailableWeaponOfType.Accuracy;
                weapon.OnTargetAccuracy = highesAvailableWeaponOfType.OnTargetAccuracy;
                weapon.MinimalHitChance = highesAvailableWeaponOfType.MinimalHitChance;
                weapon.MaximalHitChance = highesAvailableWeaponOfType.MaximalHitChance;

                if (scaleStaminaUse)
                {
                    // Proportional to level, with a floor at 20% of the top value. A top
                    // StaminaUse of 10 at level 100 gives 1 for a level-10 weapon, raised to the
                    // floor of 2.
                    weapon.StaminaUse = highesAvailableWeaponOfType.StaminaUse / highesAvailableWeaponOfType.WeaponLevel * weapon.WeaponLevel;
                    weapon.StaminaUse = weapon.StaminaUse < (0.2f * highesAvailableWeaponOfType.StaminaUse) ? (0.2f * highesAvailableWeaponOfType.StaminaUse) : weapon.StaminaUse;
                }

                if (scalePsiUse)
                {
                    weapon.PsiUse = highesAvailableWeaponOfType.PsiUse / highesAvailableWeaponOfType.WeaponLevel * weapon.WeaponLevel;
                    weapon.PsiUse = weapon.PsiUse < (0.2f * highesAvailableWeaponOfType.PsiUse) ? (0.2f * highesAvailableWeaponOfType.PsiUse) : weapon.PsiUse;
                }

                if (scaleShotGap)
                {
                    // A top weapon with no shot gap that still uses ammo is treated as having a
                    // gap of 0.1.
                    var defaultShotGap = highesAvailableWeaponOfType.ShotGap == 0.0f && highesAvailableWeaponOfType.AmmoUse > 0 ? 0.1f : highesAvailableWeaponOfType.ShotGap;
                    // Each level below the top adds perTechLevelModifier percent. For top level
                    // 100, weapon level 80 and 1.737: 20 * 1.737 / 100 + 1 = 1.3474, so a gap of
                    // 0.5 becomes about 0.674 and lower weapons fire more slowly.
                    var techLevelModifier = (((highesAvailableWeaponOfType.WeaponLevel - weapon.WeaponLevel) * perTechLevelModifier) / 100.0f) + 1.0f;
                    weapon.ShotGap = defaultShotGap * techLevelModifier;
                }

                // Passing level plus 1.0 means a weapon one level below the top reaches a modifier
                // of 1.0. With top level 100, a level-49 weapon gets 50 / 100 = 0.5.
                weapon.DamageModifier = GetDamageModifierByTechLevel(weapon.WeaponLevel + weaponLevelOverride, highesAvailableWeaponOfType.WeaponLevel, 0.1f);

                // These calls use the identifier overloads, so the values come from whatever entry
                // DamageService finds under that id.
                var ttk = DamageService.GetTimeToReachDamage(weapon.Identifier, weapon.AmmoId01, health);
                var damagePerProjectile = DamageService.GetTotalDamagePerShot(weapon.Identifier, weapon.AmmoId01);
                var damagePerClick = DamageService.GetTotalDamagePerClick(weapon.Identifier, weapon.AmmoId01);
                Console.ForegroundColor = ConsoleColor.DarkGray;
                Console.WriteLine("\t* {0} took {1} to kill - Damage Per Shot: {2} Damage Per Click: {3} ShotGap: {4}", weapon.Name.PadRight(60), GetTimeSpanString(ttk), damagePerProjectile, damagePerClick, weapon.ShotGap);
                Console.ResetColor();
            }
        }

        /// <summary>
        /// Logs each highest weapon with its family name; a weapon whose family is not found prints
        /// an empty name instead of throwing.
        /// </summary>
        private List<Weapon> GetHighestWeapons()
        {
            var highestWeapons = WeaponService.GetHighestWeapons();
            Console.WriteLine("Highest weapons are:");
            foreach (var weapon in highestWeapons)
            {
                Console.WriteLine("\t* {0} [{1}]", weapon.Name, _weaponFamilyDefinitions.FirstOrDefault(x => x.Identifier == weapon.Family)?.Name);
            }

            return highestWeapons;
        }

        /// <summary>
        /// Writes to the target set by the constructor.
        /// </summary>
        public void Persist()
        {
            Persist(_targetVirtualFileSystem);
        }

        /// <summary>
        /// Validation runs first, so duplicate active identifiers throw before any table is
        /// written.
        /// </summary>
        public void Persist(IVirtualFileSystem virtualFileSystem)
        {
            ValidateDefinitions();

            // Each field is replaced by a new identifier-sorted list. After this, the fields no
            // longer refer to the list objects passed to the services at construction.
            _shotDefinitions = _shotDefinitions.OrderBy(x => x.Identifier).ToList();
            _ammoDefinitions = _ammoDefinitions.OrderBy(x => x.Identifier).ToList();
            _weaponDefinitions = _weaponDefinitions.OrderBy(x => x.Identifier).ToList();
            _damageDefinitions = _damageDefinitions.OrderBy(x => x.Identifier).ToList();
            _weaponFamilyDefinitions = _weaponFamilyDefinitions.OrderBy(x => x.Identifier).ToList();
            _itemDefinition = _itemDefinition.OrderBy(x => x.Identifier).ToList();
            _itemModDefinition = _itemModDefinition.OrderBy(x => x.Identifier).ToList();

            // Each table is rebuilt in full from its list; shots are written first and item mods
            // last.
            _shotDefinitionDatabase.Build(virtualFileSystem, _shotDefinitions);
            _ammoDefinitionDatabase.Build(virtualFileSystem, _ammoDefinitions);
            _damageDefinitionDatabase.Build(virtualFileSystem, _damageDefinitions);
            _weaponDefinitionDatabase.Build(virtualFileSystem, _weaponDefinitions);
            _weaponFamilyDefinitionDatabase.Build(virtualFileSystem, _weaponFamilyDefinitions);
            _itemDefinitionDatabase.Build(virtualFileSystem, _itemDefinition);
            _itemModDefitinionDatabase.Build(virtualFileSystem,_itemModDefinition);
        }

        /// <summary>
        /// Uses the Minutes component, so hours are dropped: 1h 2m 3.5s prints as "2m 3s 500ms".
        /// </summary>
        private static string GetTimeSpanString(TimeSpan ttk)
        {
            return $"{ttk.Minutes}m {ttk.Seconds}s {ttk.Milliseconds}ms";
        }

        /// <summary>
        /// Exact name match ignoring case through ToLower on both sides.
        /// </summary>
        public bool HasWeapon(string weaponName)
        {
            return _weaponDefinitions.Any(x => x.Name.ToLower() == weaponName.ToLower());
        }

        /// <summary>
        /// Substring match ignoring case; the query runs in parallel, and the final OrderBy gives a
        /// stable identifier order.
        /// </summary>
        public List<Weapon> FindWeapons(string weaponName)
        {
            return _weaponDefinitions.AsParallel().Where(x => x.Name.ToLower().Contains(weaponName.ToLower())).OrderBy(x => x.Identifier).ToList();
        }

        /// <summary>
        /// Returns an empty list for id 0 or when no damage definition is found. Otherwise it
        /// returns every weapon that WeaponService reports as using the same damage identifier.
        /// </summary>
        public IEnumerable<Weapon> FindWeaponsByWeaponsSharedDamage(Weapon weapon, int ammoShotOrDamageId)
        {
            if (ammoShotOrDamageId == 0)
                return new List<Weapon>();
            var damage = DamageService.GetDamageDefinition(DamageService.GetDamageInformation(weapon, ammoShotOrDamageId));
            if (damage == null)
            {
                return new List<Weapon>();
            }

            return WeaponService.FindWeaponsBySharedDamage(damage.Identifier);
        }

        /// <summary>
        /// Public counterpart of the private DamageSlot overload, addressing the entry by ammo,
        /// shot or damage id.
        /// </summary>
        public void SetWeaponShotDamage(Weapon weapon, int ammoShotOrDamageId, double damage)
        {
            WeaponService.SetWeaponShotDamage(weapon, ammoShotOrDamageId, damage);
        }

        /// <summary>
        /// Copies clip size, ammo use, shot count, all eight ammo slots and the item-mod fields
        /// from the family's highest weapon to each weapon of the family. Afterwards the whole
        /// family shares the highest weapon's ammo and damage entries.
        /// </summary>
        public void ReArrangDamageByFamily(Weapon weapon)
        {
            // Null, familyless and inactive weapons are a no-op.
            if (weapon == null || weapon.Family == 0 || !weapon.IsActive)
                return;
            var family = _weaponFamilyDefinitions.FirstOrDefault(x => x.Identifier == weapon.Family);

            // An unknown family, or one with identifier 0, is also a no-op.
            if (family == null || family.Identifier == 0)
                return;

            var highestWeapon = WeaponService.GetHighestWeaponOf(family, false);
            foreach (var w in WeaponService.GetWeaponsOfFamily(family))
            {
                w.ClipSize = highestWeapon.ClipSize;
                w.AmmoUse = highestWeapon.AmmoUse;
                w.ShotCount = highestWeapon.ShotCount;
                w.AmmoId01 = highestWeapon.AmmoId01;
                w.AmmoId02 = highestWeapon.AmmoId02;
                w.AmmoId03 = highestWeapon.AmmoId03;
                w.AmmoId04 = highestWeapon.AmmoId04;
                w.AmmoId05 = highestWeapon.AmmoId05;
                w.AmmoId06 = highestWeapon.AmmoId06;
                w.AmmoId07 = highestWeapon.AmmoId07;
                w.AmmoId08 = highestWeapon.AmmoId08;
                w.ItemModFlag = highestWeapon.ItemModFlag;
                w.ItemModId = highestWeapon.ItemModId;
            }
        }

        /// <summary>
        /// For each active family, finds weapons of other families that share damage with the
        /// family's highest weapon. It clones that weapon's ammo, shot or damage entries when any
        /// are shared, renames the ammo, and then aligns the whole family on the highest weapon.
        /// </summary>
        public void ReOrganizeDamagesByFamilies(Dictionary<WeaponFamily, WeaponFamilyRuleSet> families)
        {
            List<Weapon> familyDamagesDone = new List<Weapon>();

            foreach (var family in families)
            {
                // Inactive families are skipped with a message, while a missing highest weapon
                // below aborts the whole pass with an exception.
                if (!family.Key.IsActive)
                {
                    Console.WriteLine("Family '{0}' is not marked as active - skipping...", family.Key);
                    continue;
                }

                var highestWeapon = WeaponService.GetHighestWeaponOf(family.Key, false);
                if (highestWeapon == null)
                {
                    throw new InvalidOperationException(string.Format("CRITICAL ERROR: NO WEAPON ENTRY FOUND FOR RULESET: '{0}' ID: {1}", family.Key, family.Value.FamilyName));
                }
                Console.WriteLine("*** [F:{0}-A:{2}] {1}", highestWeapon.Family, highestWeapon.Name, highestWeapon.AmmoId01);

                // Map ammos
                var damageCheckList = new List<Weapon>(FindWeaponsByWeaponsSharedDamage(highestWeapon, highestWeapon.AmmoId01));
                // Slot 1 is always queried; FindWeaponsByWeaponsSharedDamage would return an empty
                // list for an id of 0 anyway.
                if (highestWeapon.AmmoId02 != 0)
                    damageCheckList.AddRange(FindWeaponsByWeaponsSharedDamage(highestWeapon, highestWeapon.AmmoId02));
                if (highestWeapon.AmmoId03 != 0)
                    damageCheckList.AddRange(FindWeaponsByWeaponsSharedDamage(highestWeapon, highestWeapon.AmmoId03));
                if (highestWeapon.AmmoId04 != 0)
                    damageCheckList.AddRange(FindWeaponsByWeaponsSharedDamage(highestWeapon, highestWeapon.AmmoId04));
                if (highestWeapon.AmmoId05 != 0)
                    damageCheckList.AddRange(FindWeaponsByWeaponsSharedDamage(highestWeapon, highestWeapon.AmmoId05));
                if (highestWeapon.AmmoId06 != 0)
                    damageCheckList.AddRange(FindWeaponsByWeaponsSharedDamage(highestWeapon, highestWeapon.AmmoId06));
                if (highestWeapon.AmmoId07 != 0)
                    damageCheckList.AddRange(FindWeaponsByWeaponsSharedDamage(highestWeapon, highestWeapon.AmmoId07));
                if (highestWeapon.AmmoId08 != 0)
                    damageCheckList.AddRange(FindWeaponsByWeaponsSharedDamage(highestWeapon, highestWeapon.AmmoId08));

                // Removes weapons found through more than one slot, using Weapon's equality.
                damageCheckList = damageCheckList.Distinct().ToList();

                if (damageCheckList == null)
                {
                    throw new InvalidOperationException(string.Format("CRITICAL ERROR: NO DAMAGE ENTRY FOUND FOR WEAPON: '{0}' ID: {1}", highestWeapon.Name, highestWeapon.Identifier));
                }

                // filter existing damage info's
                var weaponsWithDuplicatedAmmo = damageCheckList
                    .Where(x => x.Family != highestWeapon.Family && x.Identifier != highestWeapon.Identifier && x.Family > 0).ToList();

                // Debug show filtered info
                Console.WriteLine("{0} weapon(s) found with shared damage info", weaponsWithDuplicatedAmmo.Count);

                // Slot id maps to the ammo name and mod prefix. For a repeated slot id, the prefix
                // comes from the last matching slot while the name comes from the first, because
                // GetAmmoNameFromRuleSet uses FirstOrDefault.
                var slotToAmmoName = new Dictionary<int, string>();
                var slotToModPrefix = new Dictionary<int, string>();

                foreach (var damageSlotSet in family.Value.DamageSlotSets)
                {
                    slotToAmmoName[damageSlotSet.SlotId] = GetAmmoNameFromRuleSet(family.Value, damageSlotSet.SlotId);
                }

                foreach (var damageSlotSet in family.Value.DamageSlotSets)
                {
                    slotToModPrefix[damageSlotSet.SlotId] = damageSlotSet.ModPrefix;
                }

                // look in dubplications for distinct damages
                if ((weaponsWithDuplicatedAmmo.Count > 0) && familyDamagesDone.All(x => x != highestWeapon))
                {
                    // Found distinct damage
                    foreach (var weaponWithDuplicatedAmmo in weaponsWithDuplicatedAmmo)
                    {
                        // Lists the weapons whose damage is shared with this family before the
                        // cloning.
                        Console.WriteLine("\t[F:{0}-A:{2}] {1}", weaponWithDuplicatedAmmo.Family, weaponWithDuplicatedAmmo.Name, weaponWithDuplicatedAmmo.AmmoId01);
                    }

                    // Cloning happens only when another family's weapon shares damage and this
                    // highest weapon has not been handled earlier in the same call.
                    WeaponService.CloneWeaponAmmoShotOrDamageInfo(
                        highestWeapon,
                        slotToAmmoName,
                        slotToModPrefix
                    );

                    // The record lives only for this call, so each highest weapon is cloned at
                    // most once per pass. Renaming and ReArrangDamageByFamily below run whether or
                    // not cloning happened.
                    familyDamagesDone.Add(highestWeapon);
                }

                // rename when necessary
                WeaponService.RenameWeaponsAmmo(highestWeapon, slotToAmmoName, slotToModPrefix);

                // Override Ammos
                ReArrangDamageByFamily(highestWeapon);

                // Blank line separating the log output of each family.
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Builds the ammo name for a slot. With DesiredAmmoName "Rail" and slot Name "AP" it
        /// returns "Rail - AP"; a blank slot name gives "Rail", and a missing slot gives an empty
        /// string.
        /// </summary>
        private string GetAmmoNameFromRuleSet(WeaponFamilyRuleSet value, int slot)
        {
            var slotObject = value.DamageSlotSets.FirstOrDefault(x => x.SlotId == slot);
            if (slotObject == null)
                return string.Empty;

            if (!string.IsNullOrWhiteSpace(slotObject.Name))
                return value.DesiredAmmoName + " - " + slotObject.Name;

            return value.DesiredAmmoName;
        }

        /// <summary>
        /// Throws on the first table with repeated active identifiers, checked in the order damage,
        /// ammo, shot, item, weapon, item mod. Weapon families are not checked.
        /// </summary>
        public void ValidateDefinitions()
        {
            if (HasDuplicates(_damageDefinitions))
            {
                throw new InvalidOperationException("Duplicates found!: DAMAGE");
            }

            if (HasDuplicates(_ammoDefinitions))
            {
                throw new InvalidOperationException("Duplicates found!: AMMO");
            }

            if (HasDuplicates(_shotDefinitions))
            {
                throw new InvalidOperationException("Duplicates found!: SHOT");
            }

            if (HasDuplicates(_itemDefinition))
            {
                throw new InvalidOperationException("Duplicates found!: ITEM");
            }

            if (HasDuplicates(_weaponDefinitions))
            {
                throw new InvalidOperationException("Duplicates found!: WEAPON");
            }

            if (HasDuplicates(_itemModDefinition))
            {
                throw new InvalidOperationException("Duplicates found!: MOD");

            }
        }

        /// <summary>
        /// Only prints duplicates, never throws; item mods and families are not checked here.
        /// </summary>
        public void CheckDefinitions()
        {
            if (HasDuplicates(_damageDefinitions))
            {
                ShowDuplicates(_damageDefinitions, "DAMAGE");
            }

            if (HasDuplicates(_ammoDefinitions))
            {
                ShowDuplicates(_ammoDefinitions, "AMMO");
            }

            if (HasDuplicates(_shotDefinitions))
            {
                ShowDuplicates(_shotDefinitions, "SHOT");
            }

            if (HasDuplicates(_itemDefinition))
            {
                ShowDuplicates(_itemDefinition, "ITEM");
            }

            if (HasDuplicates(_weaponDefinitions))
            {
                ShowDuplicates(_weaponDefinitions, "WEAPON");
            }
        }

        /// <summary>
        /// Prints one identifier per duplicate group, taken from the group's first entry.
        /// </summary>
        private void ShowDuplicates<T>(IEnumerable<T> enumerable, string type) where T : IIxsarixDefinition
        {
            Console.WriteLine("**** {0} DUPLICATES ****", type);
            foreach (var damageDuplicates in FindDuplicates(enumerable))
            {
                Console.WriteLine("\t* " + damageDuplicates.FirstOrDefault().Identifier);
            }
            Console.WriteLine("**** {0} DUPLICATES EOF ****", type);
        }

        /// <summary>
        /// Inactive entries are ignored. Two active entries with id 5 return true; one active and
        /// one inactive entry with id 5 return false.
        /// </summary>
        public bool HasDuplicates<T>(IEnumerable<T> enumerable) where T : IIxsarixDefinition
        {
            return enumerable.Where(x => x.IsActive)
                .GroupBy(x => x.Identifier)
                .Where(group => group.Count() > 1)
                .Select(group => group.Key).ToList().Any();
        }

        /// <summary>
        /// Duplicate ids are found among active entries only, but each returned list holds every
        /// entry with that id, inactive ones included. Two active and one inactive entry with id 5
        /// give one list of three. The input is enumerated again for each duplicate id.
        /// </summary>
        public List<List<T>> FindDuplicates<T>(IEnumerable<T> enumerable) where T : IIxsarixDefinition
        {

            return enumerable.Where(x => x.IsActive)
                .GroupBy(x => x.Identifier)
                .Where(group => group.Count() > 1)
                .Select(group => group.Key).ToList().Select(damageDuplicate => enumerable.Where(x => x.Identifier == damageDuplicate).ToList()).ToList();
        }

    }
}

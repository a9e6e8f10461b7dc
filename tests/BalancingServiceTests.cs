/*
 * Tests BalancingService against the sample definition tables: auto-balancing a rule set, keeping
 * template and custom-shot fields, cloning ammo that another family shares, and refusing to write
 * duplicate entries. Tables come from TestData.FileSystem or a copy of it, so the shared sample is
 * never changed. Balancing changes the service's tables in memory, and the results are read
 * through its WeaponService. Persist then writes those tables to a file system, and a second
 * BalancingService built on that file system reads them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Maps;
using Ixsarix.Pegasus.Data.Enums;
using Ixsarix.Pegasus.Game.GamePlay;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using Xunit;

namespace Ixsarix.Pegasus.Game.Tests
{
    public class BalancingServiceTests
    {
        /// <summary>
        /// Deserializes ruleset.xml from the test data folder. The using block closes the file
        /// before the rule set is returned.
        /// </summary>
        private static AutoBalancingRuleSet ExampleRuleSet()
        {
            using (var stream = File.OpenRead(Path.Combine(TestData.Folder, "ruleset.xml")))
            {
                return (AutoBalancingRuleSet)new XmlSerializer(typeof(AutoBalancingRuleSet)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Builds a rule set with a health pool of 1200 and one enabled family, identifier 1, that
        /// must reach it within 5 seconds. The template and the null-value flag are passed through.
        /// A disabled family 2 is added, which the balancing is expected to leave alone.
        /// </summary>
        private static AutoBalancingRuleSet RifleRuleSet(Weapon template, bool ignoreNullValues, DamageSlot slot)
        {
            var family = new WeaponFamilyRuleSet { IsEnabled = true, TargetFamilyIdentifier = 1, FamilyName = "Rifles", TimeBoxToReachHealthPool = TimeSpan.FromSeconds(5), WeaponTemplate = template, IgnoreNullValues = ignoreNullValues };
            // This adds to the caller's slot, so each call needs a fresh DamageSlot or the KIN
            // rule would be added twice.
            slot.DamageRuleSets.Add(new DamageRuleSet { Target = DamageTarget.KIN, Percentage = 100 });
            family.DamageSlotSets.Add(slot);
            var ruleSet = new AutoBalancingRuleSet { HealthPool = 1200 };
            ruleSet.WeaponFamilyRuleSets.Add(family);
            ruleSet.WeaponFamilyRuleSets.Add(new WeaponFamilyRuleSet { IsEnabled = false, TargetFamilyIdentifier = 2 });
            return ruleSet;
        }

        [Fact]
        public void AutoBalancingWritesTheBalancedTables()
        {
            // The results go to an empty new folder, and the service is built to read the sample
            // and write there, so the sample files are not touched.
            var target = new FolderVirtualFileSystem(TestData.NewFolder());
            var balancing = new BalancingService(TestData.FileSystem, target);
            balancing.DoAutoBalancing(ExampleRuleSet());
            balancing.Persist();

            // A second service built on the target reads back what Persist wrote, so the
            // assertions below check the written files and not the first service's tables.
            var balanced = new BalancingService(target).WeaponService;
            var weapon = balanced.GetWeaponDescription(3).Weapon;
            var rifleDamage = balanced.GetDamageInformation(balanced.GetAmmo(1));
            var beamDamage = balanced.GetDamageInformation(balanced.GetWeaponDescription(6).Weapon, 1) as Damage;

            // All three weapons in weapon 3's family are expected to share clip size 40.
            Assert.Equal(new[] { 40, 40, 40 }, balanced.GetWeaponsOfFamily(balanced.GetFamily(weapon)).Select(x => x.ClipSize));
            Assert.Equal(new[] { 0.15f, 40f, 1f }, new[] { weapon.ShotGap, weapon.StaminaUse, weapon.DamageModifier });
            Assert.Equal(61f / 120f, balanced.GetWeaponDescription(2).Weapon.DamageModifier, 5);
            Assert.Equal(31f / 120f, balanced.GetWeaponDescription(1).Weapon.DamageModifier, 5);
            Assert.Equal(0.51f, balanced.GetWeaponDescription(5).Weapon.DamageModifier, 5);
            Assert.Equal(new[] { 64f, 16f / 3f }, new[] { rifleDamage.InstantDamageValue1, rifleDamage.DamageOverTimeValue1 });
            Assert.Equal((int)DamageHitEffect.Blood, rifleDamage.GfxType);
            Assert.Equal(new[] { 42f, 9f }, new[] { beamDamage.InstantDamageValue1, beamDamage.DamageOverTimeValue1 });
            Assert.Equal(0.4f, balanced.GetWeaponDescription(4).Weapon.ShotTime);
            // Tech-level modifiers are asked of the first service, the one that ran the balancing:
            // levels 6, 30 and 240 give 0.1, 0.25 and 2.
            Assert.Equal(new[] { 0.25f, 0.1f, 2f }, new[] { balancing.GetDamageModifierByTechLevel(30), balancing.GetDamageModifierByTechLevel(6), balancing.GetDamageModifierByTechLevel(240) });
        }

        [Fact]
        public void TemplatesKeepDeniedPropertiesAndCustomShotsAreAttached()
        {
            // Works on a copy of the sample and never persists it, so everything below is read
            // from the service's tables in memory.
            var balancing = new BalancingService(TestData.Copy());
            var slot = new DamageSlot { SlotId = 1, IsCustomShot = true, CustomShotTemplate = new Shot { CustomType = 3, FrameFx = "f", HitFx = "h", Mass = 7, Radius = 2, Speed = 100 } };
            // The template has identifier 99, level 5, item 7 and clip 50. IgnoreNullValues is
            // off, so the template's unset fields also count.
            balancing.DoAutoBalancing(RifleRuleSet(new Weapon { Identifier = 99, WeaponLevel = 5, ItemId = 7, ClipSize = 50 }, false, slot));

            var weapons = balancing.WeaponService;
            var rifle = weapons.GetWeaponDescription(3).Weapon;
            // Weapon 3 keeps its own level 120, item 103 and ammo 1, and takes only the template's
            // clip size 50.
            Assert.Equal(new[] { 120, 103, 1, 50 }, new[] { rifle.WeaponLevel, rifle.ItemId, rifle.AmmoId01, rifle.ClipSize });
            // With null values not ignored, the template's default StaminaUse of 0 is expected to
            // replace the table's value.
            Assert.Equal(0f, rifle.StaminaUse);
            Assert.Equal(0.2f, weapons.GetWeaponDescription(4).Weapon.DamageModifier);

            // Ammo 1 is expected to switch to a custom shot, identifier 2 with damage 10, that
            // carries the custom-shot template's type, mass, radius, speed and hit effect.
            var ammo = weapons.GetAmmo(1);
            var shot = weapons.GetShot(ammo.ShotId);
            Assert.Equal(new[] { (int)AmmoShotType.Custom, 2, 10 }, new[] { ammo.ShotType, shot.Identifier, shot.DamageId });
            Assert.Equal(new[] { 3, 7, 2, 100 }, new[] { shot.CustomType, shot.Mass, shot.Radius, shot.Speed });
            Assert.Equal("h", shot.HitFx);
        }

        [Fact]
        public void AmmoSharedWithAnotherFamilyIsClonedForTheBalancedFamily()
        {
            var source = TestData.Copy();
            var weapons = new DefinitionDatabase<WeaponMap, Weapon>();
            var table = weapons.Get(source).ToList();
            // The sixth weapon row is set to type 4 and the table is rebuilt into the copy before
            // the service reads it. Type 4 is the type whose slots read ammo in
            // SlotsReadShotsOrAmmoByWeaponType.
            table[5].WeaponType = 4;
            weapons.Build(source, table);

            var balancing = new BalancingService(source);
            // No template and null values ignored, so only the damage slot with prefix RS drives
            // the balancing.
            balancing.DoAutoBalancing(RifleRuleSet(null, true, new DamageSlot { SlotId = 1, ModPrefix = "RS" }));
            var rifle = balancing.WeaponService.GetWeaponDescription(3).Weapon;

            // The balanced family's weapons are expected to move to a new ammo 3 with damage 1701.
            // Weapon 6 keeps ammo 1, and ammo 1's instant damage stays 40, so the other family's
            // ammo is left as it was.
            Assert.Equal(new[] { 3, 3, 3 }, balancing.WeaponService.GetWeaponsOfFamily(balancing.WeaponService.GetFamily(rifle)).Select(x => x.AmmoId01));
            Assert.Equal(1, balancing.WeaponService.GetWeaponDescription(6).Weapon.AmmoId01);
            Assert.Equal(1701, balancing.WeaponService.GetAmmo(3).DamageId);
            Assert.Equal(40f, balancing.WeaponService.GetDamageInformation(balancing.WeaponService.GetAmmo(1)).InstantDamageValue1);
        }

        [Fact]
        public void DuplicatesAreFoundAndRefused()
        {
            // The sample weapon table plus an inactive entry that reuses identifier 2.
            var table = new DefinitionDatabase<WeaponMap, Weapon>().Get(TestData.FileSystem).ToList();
            table.Add(new Weapon { Identifier = 2, IsActive = false, Name = "Old" });
            // The service gets only this weapon table, and every other table is empty. The same
            // list is changed further below, and the later checks are expected to see that change.
            var balancing = new BalancingService(new List<Item>(), table, new List<Ammo>(), new List<Damage>(), new List<Shot>(), new List<WeaponFamily>(), new List<ItemMod>());
            var target = TestData.NewFolder();

            // An inactive entry with an identifier already in use is not counted as a duplicate on
            // its own.
            Assert.False(balancing.HasDuplicates(table));
            table.Add(new Weapon { Identifier = 2, IsActive = true, Name = "Copy" });
            Assert.True(balancing.HasDuplicates(table));
            // Once an active copy exists, the single group is expected to list all three entries
            // with identifier 2 in table order, the inactive one included.
            Assert.Equal(new[] { "Rifle TL 60", "Old", "Copy" }, balancing.FindDuplicates(table).Single().Select(x => x.Name));
            balancing.CheckDefinitions();
            // CheckDefinitions does not throw. ValidateDefinitions throws and names the table that
            // holds the duplicates.
            Assert.Equal("Duplicates found!: WEAPON", Assert.Throws<InvalidOperationException>(() => balancing.ValidateDefinitions()).Message);
            // Persist refuses before writing anything, so the target folder stays empty.
            Assert.Throws<InvalidOperationException>(() => balancing.Persist(new FolderVirtualFileSystem(target)));
            Assert.Empty(Directory.GetFiles(target));
        }
    }
}

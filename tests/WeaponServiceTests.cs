/*
 * Exercises the weapon service against the sample data: lookups across weapons, ammo, shots,
 * damages, families and items, icons cut from a sprite sheet, and creating, cloning, renaming and
 * re-damaging weapons. Tests that write call Persist on a private copy of the data and then load a
 * fresh service from it, so only values that reached the files are checked. One helper builds a
 * service from in-memory lists without any files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.Enums;
using Ixsarix.Pegasus.Game.GamePlay;
using Ixsarix.Pegasus.Game.WeaponSystem;
using Xunit;

namespace Ixsarix.Pegasus.Game.Tests
{
    public class WeaponServiceTests
    {
        private static Weapon Weapon(IWeaponService service, int identifier)
        {
            return service.GetWeaponDescription(identifier).Weapon;
        }

        /// <summary>
        /// Reads the sheet as two 32-pixel columns, so tile i starts at x = (i % 2) * 32 and y = (i
        /// / 2) * 32. For example, tile 2 starts at (0, 32). Every pixel must match.
        /// </summary>
        private static void AssertTile(Bitmap icon, int tileIndex)
        {
            using (var sheet = new Bitmap(Path.Combine(TestData.Folder, "ICONS", "1.PNG")))
            {
                Assert.Equal(new Size(32, 32), icon.Size);
                for (var y = 0; y < 32; y++)
                {
                    for (var x = 0; x < 32; x++)
                    {
                        Assert.Equal(sheet.GetPixel(tileIndex % 2 * 32 + x, tileIndex / 2 * 32 + y), icon.GetPixel(x, y));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a service from lists alone: ammo 1 and 2, plus one ammo item 201 whose type is 2
        /// and whose Spec01 is 2.
        /// </summary>
        private static WeaponService FromLists()
        {
            return new WeaponService(new List<Item> { new Item { Identifier = 201, IsActive = true, ItemType = 2, Spec01 = 2 } }, new List<Weapon>(),
                new List<Ammo> { new Ammo { Identifier = 1, IsActive = true }, new Ammo { Identifier = 2, IsActive = true } }, new List<Damage>(), new List<Shot>(), new List<WeaponFamily>(), new List<ItemMod>());
        }

        [Fact]
        public void WeaponLookUps()
        {
            var balancing = new BalancingService(TestData.FileSystem);
            var service = balancing.WeaponService;
            var rifle = Weapon(service, 3);
            var beam = Weapon(service, 6);
            var rifles = service.GetFamily(rifle);

            // FindWeapons("rifle") finds three weapons, but HasWeapon("Rifle") is false while the
            // full upper-case name is found. The two lookups therefore match names differently.
            Assert.Equal(new[] { 1, 2, 3 }, balancing.FindWeapons("rifle").Select(x => x.Identifier));
            Assert.True(balancing.HasWeapon("RIFLE TL 60"));
            Assert.False(balancing.HasWeapon("Rifle"));
            Assert.Equal("Rifles", rifles.Name);
            Assert.Equal(3, service.GetWeaponsOfFamily(rifles).Count);
            Assert.Same(rifle, service.GetHighestWeaponOf(rifles));
            // Returns the highest weapon per family, with 6 listed before 3.
            Assert.Equal(new[] { 6, 3 }, service.GetHighestWeapons().Select(x => x.Identifier));
            // Ammo id 1 leads to weapons 1 to 3, shot id 1 to weapons 4 to 6, and shared damage 10
            // to weapons 1 to 3. Slot 0 matches no weapons.
            Assert.Equal(new[] { 1, 2, 3 }, service.FindWeaponsByAmmoOrNegativeDamageId(1).Select(x => x.Identifier).OrderBy(x => x));
            Assert.Equal(new[] { 4, 5, 6 }, service.FindWeaponsByShotOrNegativeDamageId(1).Select(x => x.Identifier).OrderBy(x => x));
            Assert.Equal(new[] { 1, 2, 3 }, service.FindWeaponsBySharedDamage(10).Select(x => x.Identifier).OrderBy(x => x));
            Assert.Equal(new[] { 4, 5, 6 }, balancing.FindWeaponsByWeaponsSharedDamage(beam, 1).Select(x => x.Identifier).OrderBy(x => x));
            Assert.Empty(balancing.FindWeaponsByWeaponsSharedDamage(beam, 0));
            Assert.Equal(10, service.GetAmmo(1).DamageId);
            Assert.Equal(20, service.GetShot(1).DamageId);
            Assert.Equal(201, service.GetAmmoItem(1).Identifier);
            Assert.Equal(103, service.GetWeaponItem(rifle).Identifier);
            // For the rifle, slot 1 resolves to the ammo object itself. For the beam, it resolves
            // to damage 20, which shot 1 points to.
            Assert.Same(service.GetAmmo(1), service.GetDamageInformation(rifle, 1));
            Assert.Equal(20, service.GetDamageInformation(beam, 1).Identifier);
            Assert.Equal(10, service.GetDamageInformation(service.GetAmmo(1)).Identifier);
        }

        [Fact]
        public void IconsAreCutFromTheSheets()
        {
            var service = new WeaponService(TestData.FileSystem);

            AssertTile(service.GetAmmoIcon(1), 2);
            AssertTile(service.GetWeaponDescription(5).Icon, 1);
            Assert.Null(service.GetAmmoIcon(2));
            Assert.Null(FromLists().GetAmmoIcon(2));
        }

        [Fact]
        public void NewWeaponsArePersistedAndReadBack()
        {
            // The service writes into a fresh copy of the data, and a second service loads the
            // same folder to check the result.
            var fileSystem = TestData.Copy();
            var service = new WeaponService(fileSystem);
            var family = service.CreateWeaponFamily("Pistols");

            // Passing name Pistol and level 50 stores the weapon as "Pistol TL 50". Its item gets
            // tech level 50 and a Spec01 that points back at the weapon's identifier.
            var pistol = service.CreateWeapon("Pistol", 50, WeaponTypeIdentifier.Melee, true);
            pistol.SetFamily(family);
            // A slot has to exist before AddAmmo can fill index 0. The stored AmmoIndex then reads
            // 1.
            pistol.DamageInformation.Add(null);
            pistol.AddAmmo(service.GetAmmo(2), 0);

            // The clone of weapon 3 becomes id 8 with level 90 and Aggressive 0. It keeps the
            // rifle family, the stamina use of 40 and AmmoId02, while slot 1 gets the cloned
            // "Carbine Flechette" ammo.
            var carbine = service.CloneWeapon(3, "Carbine", 90, false);
            service.CloneDamageInfo(carbine.Weapon, 1, 1, "Carbine Flechette");
            // Both weapons are committed before Persist, and only then do they appear in the
            // reloaded service.
            service.Commit(pistol);
            service.Commit(carbine);
            service.Persist();

            var reloaded = new WeaponService(fileSystem);
            var pistolWeapon = reloaded.GetWeaponDescription(pistol.Identifier);
            Assert.Equal("Pistol TL 50", pistolWeapon.Weapon.Name);
            Assert.Equal(50, pistolWeapon.Weapon.WeaponLevel);
            Assert.Equal(WeaponTypeIdentifier.Melee, pistolWeapon.WeaponType);
            Assert.Equal(1, pistolWeapon.Weapon.AmmoIndex);
            Assert.Equal("Pistols", pistolWeapon.Family.Name);
            Assert.Equal(50, pistolWeapon.Item.TechLevel);
            Assert.Equal(pistolWeapon.Identifier, pistolWeapon.Item.Spec01);

            var carbineWeapon = reloaded.GetWeaponDescription(carbine.Identifier);
            Assert.Equal(8, carbineWeapon.Identifier);
            Assert.Equal(90, carbineWeapon.Weapon.WeaponLevel);
            Assert.Equal(0, carbineWeapon.Weapon.Aggressive);
            Assert.Equal(40f, carbineWeapon.Weapon.StaminaUse);
            Assert.Equal(2, carbineWeapon.Weapon.AmmoId02);
            Assert.Equal("Carbine Flechette", reloaded.GetAmmoItem(carbineWeapon.Weapon.AmmoId01).Name);
            Assert.Equal("Carbine", carbineWeapon.Item.Name);
            Assert.Equal(90, carbineWeapon.Item.TechLevel);
            Assert.Equal("Rifles", carbineWeapon.Family.Name);
            Assert.Equal(2, carbineWeapon.DamageInformation.Count);
        }

        [Fact]
        public void SlotsTakeOnlyWhatTheWeaponTypeAllows()
        {
            var service = new WeaponService(TestData.FileSystem);
            // Both weapons get a null slot at index 0, so the calls below are tested on an
            // existing slot.
            var rifle = service.CreateWeapon("Rifle", 50, WeaponTypeIdentifier.Rifle, true);
            var melee = service.CreateWeapon("Knife", 50, WeaponTypeIdentifier.Melee, true);
            rifle.DamageInformation.Add(null);
            melee.DamageInformation.Add(null);

            Assert.Equal(50, rifle.Weapon.WeaponLevel);
            Assert.Equal((int)WeaponTypeIdentifier.Rifle, rifle.Weapon.WeaponType);
            Assert.Equal(50, rifle.Item.TechLevel);
            // A rifle accepts only shots and refuses ammo and damage. A melee weapon refuses shots
            // but accepts damage, and ammo too, as the pistol test shows.
            Assert.Throws<InvalidOperationException>(() => rifle.AddAmmo(service.GetAmmo(1), 0));
            Assert.Throws<InvalidOperationException>(() => rifle.AddDamage(new Damage(), 0));
            Assert.Throws<InvalidOperationException>(() => melee.AddShot(service.GetShot(1), 0));
            rifle.AddShot(service.GetShot(1), 0);
            melee.AddDamage(new Damage(), 0);
            Assert.Same(service.GetShot(1), rifle.DamageInformation[0]);
            Assert.Equal(1, melee.Weapon.AmmoIndex);
        }

        [Fact]
        public void AmmoChainsAreClonedAndRenamed()
        {
            var fileSystem = TestData.Copy();
            var service = new WeaponService(fileSystem);
            var rifle = Weapon(service, 3);
            var beam = Weapon(service, 6);

            // The clones get damage ids 1701 to 1704 in call order. Rifle slots 1 and 2 point to
            // new ammo 3 and 4. Slot 3 cloned from damage -10 stores -1703, and the beam's slot 1
            // moves to shot 2.
            service.SetAmmoName(rifle, 1, "Flechette", "F");
            var flechette = (Ammo)service.CloneDamageInfo(rifle, 1, 1, "Flechette II", "F2");
            var slugs = (Ammo)service.CloneDamageInfo(rifle, 2, 2, "Slugs", "SL");
            var damage = (Damage)service.CloneDamageInfo(rifle, -10, 3);
            var shot = (Shot)service.CloneDamageInfo(beam, 1, 1);
            // Slot 2 is renamed to "Big Slugs" with a null prefix, and the reloaded mods still
            // show its earlier prefix SL.
            service.RenameWeaponsAmmo(rifle, new Dictionary<int, string> { { 2, "Big Slugs" } }, new Dictionary<int, string> { { 2, null } });
            // Setting the name of an ammo on a list-built service that has no matching item
            // completes without an exception.
            FromLists().SetAmmoName(new Weapon { WeaponType = 4, AmmoId01 = 1 }, 1, "Unlisted");

            Assert.Equal(new[] { 3, 4, -1703 }, new[] { rifle.AmmoId01, rifle.AmmoId02, rifle.AmmoId03 });
            Assert.Equal(new[] { 1701, 1702 }, new[] { flechette.DamageId, slugs.DamageId });
            Assert.Equal(40f, damage.InstantDamageValue1);
            Assert.Equal(2, beam.AmmoId01);
            Assert.Equal(1704, shot.DamageId);
            // Persists the changes so the checks below read names and prefixes back from the
            // files.
            service.Persist();

            var reloaded = new BalancingService(fileSystem);
            var weapons = reloaded.WeaponService;
            var mods = reloaded.ItemModService;
            Assert.Equal("Flechette", weapons.GetAmmoItem(1).Name);
            // Mod items are named after the ammo followed by "converter mod".
            Assert.Equal("Flechette converter mod", mods.GetModItem(weapons.GetAmmo(3)).Name);
            Assert.Equal("F", mods.GetMod(weapons.GetAmmo(3)).Prefix);
            Assert.Equal("Flechette II", weapons.GetAmmoItem(3).Name);
            Assert.Equal(new[] { "F", "F2", "SL" }, mods.GetMods(Weapon(weapons, 3)).Select(x => x.Prefix));
            Assert.Equal("Big Slugs", weapons.GetAmmoItem(4).Name);
            Assert.Equal("Big Slugs converter mod", mods.GetModItem(weapons.GetAmmo(4)).Name);
        }

        [Fact]
        public void DamageValuesAreSetRawAndBySlot()
        {
            var service = new WeaponService(TestData.FileSystem);
            var rifle = Weapon(service, 3);
            var damage = service.GetDamageInformation(service.GetAmmo(1));

            // A plain value sets one instant damage of 100 and clears damage over time.
            service.SetWeaponShotDamage(rifle, 1, 100);
            Assert.Equal(new[] { 100f, 0f }, new[] { damage.InstantDamageValue1, damage.DamageOverTimeValue1 });
            Assert.Equal(new[] { 1, 0 }, new[] { damage.NumberOfInstantDamages, damage.NumberOfDamageOverTimes });

            var slot = new DamageSlot { SlotId = 1 };
            slot.DamageRuleSets.Add(new DamageRuleSet { Target = DamageTarget.KIN, Percentage = 50 });
            slot.DamageRuleSets.Add(new DoTDamageRuleSet { Target = DamageTarget.FIRE, Percentage = 30, Duration = 6, EffectType = PlayerTempEffectIdentifiers.Effect4001 });
            slot.DamageRuleSets.Add(new DamageRuleSet { Target = DamageTarget.PIERCING, Percentage = 20 });
            slot.DamageRuleSets.Add(new DoTDamageRuleSet { Target = DamageTarget.PSI, Percentage = 7, Duration = 10, EffectType = (PlayerTempEffectIdentifiers)DamageEffectTypeIdentifier.Health });
            // Instant parts are filled in list order: 50% of 200 is 100 for KIN and 20% of 200 is
            // 40 for PIERCING. The over-time parts fill their own slots in order, with their
            // durations and effect types.
            service.SetWeaponShotDamage(rifle, slot, 200);

            Assert.Equal(new[] { 100f, 40f }, new[] { damage.InstantDamageValue1, damage.InstantDamageValue2 });
            Assert.Equal(new[] { (int)DamageTarget.KIN, (int)DamageTarget.PIERCING }, new[] { damage.InstantDamageTarget1, damage.InstantDamageTarget2 });
            Assert.Equal(20f, damage.DamageOverTimeValue1, 3);
            // Effect4001 is stored as the number 4001.
            Assert.Equal(new[] { (int)DamageTarget.FIRE, 6, 4001 }, new[] { damage.DamageOverTimeTarget1, damage.DamageOverTimeDuration1, damage.DamageOverTimeType1 });
            Assert.Equal(7f, damage.DamageOverTimeValue2);
            Assert.Equal(new[] { 10, 3500 }, new[] { damage.DamageOverTimeDuration2, damage.DamageOverTimeType2 });
            Assert.Equal(new[] { 2, 2 }, new[] { damage.NumberOfInstantDamages, damage.NumberOfDamageOverTimes });
        }

        [Fact]
        public void CustomShotsCarryEffectsOnlyUpToTypeSeven()
        {
            var service = new WeaponService(TestData.FileSystem);
            var ammo = service.GetAmmo(2);

            // Attaching a custom shot creates a new shot, numbered 2, then 3, then 4 on later
            // calls. The ammo's ShotType becomes Custom, and the new shot gets damage id 11 and
            // the frame effect.
            service.AttachCustomShot(ammo, CustomShotType.Explosive, "frame", "hit");
            var shot = service.GetShot(ammo.ShotId);
            Assert.Equal(new[] { 2, 1, 11, (int)AmmoShotType.Custom }, new[] { shot.Identifier, shot.CustomType, shot.DamageId, ammo.ShotType });
            Assert.Equal("frame", shot.FrameFx);

            service.AttachCustomShot(ammo, CustomShotType.Plain, "frame", "hit");
            // The Plain type stores -8 and an empty hit effect even though "hit" was passed.
            // Burning stores -2.
            Assert.Equal(-8, service.GetShot(3).CustomType);
            Assert.Equal(string.Empty, service.GetShot(3).HitFx);
            service.AttachCustomShot(ammo, CustomShotType.Burning, null, " ");
            Assert.Equal(-2, service.GetShot(4).CustomType);
        }
    }
}

/*
 * Tests ItemModService, both through a BalancingService built from the sample tables and on its
 * own. It covers which weapons use an ammo, which slot an ammo is in, the mod and mod item of an
 * ammo, creating a mod for a weapon, and matching mods by the weapon's flag bits.
 */
using System.Linq;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Maps;
using Ixsarix.Pegasus.Game.GamePlay;
using Xunit;

namespace Ixsarix.Pegasus.Game.Tests
{
    public class ItemModServiceTests
    {
        /// <summary>
        /// Reads one table from the sample file system into a new list, so each call gives a list
        /// that a test may change.
        /// </summary>
        private static System.Collections.Generic.List<T> Table<TMap, T>() where TMap : IDefinitionMap, new() where T : IxsarixDefinitionBase, new()
        {
            return new DefinitionDatabase<TMap, T>().Get(TestData.FileSystem).ToList();
        }

        [Fact]
        public void ModsAreFoundByAmmoSlotAndCreated()
        {
            var balancing = new BalancingService(Table<ItemMap, Item>(), Table<WeaponMap, Weapon>(), Table<AmmoMap, Ammo>(), Table<DamageMap, Damage>(),
                Table<ShotMap, Shot>(), Table<WeaponFamilyMap, WeaponFamily>(), Table<ItemModMap, ItemMod>());
            var mods = balancing.ItemModService;
            var rifle = balancing.WeaponService.GetWeaponDescription(3).Weapon;
            var lowRifle = balancing.WeaponService.GetWeaponDescription(1).Weapon;
            var rounds = balancing.WeaponService.GetAmmo(1);
            var apRounds = balancing.WeaponService.GetAmmo(2);

            // Ammo 2 is expected on weapons 1, 2 and 3 and in weapon 3's second slot. Weapon 6
            // gives slot 0 for it.
            Assert.Equal(new[] { 1, 2, 3 }, mods.GetWeaponsByAmmo(apRounds).Select(x => x.Identifier));
            Assert.Equal(2, mods.GetAmmoSlotId(rifle, apRounds));
            Assert.Equal(0, mods.GetAmmoSlotId(balancing.WeaponService.GetWeaponDescription(6).Weapon, apRounds));
            // Ammo 1 has mod 1 and mod item 301. Ammo 2 has neither until a mod is created for it.
            Assert.Equal(1, mods.GetMod(rounds).Identifier);
            Assert.Equal(301, mods.GetModItem(rounds).Identifier);
            Assert.Single(mods.GetMods(rifle, true));
            Assert.Empty(mods.GetMods(lowRifle));
            Assert.Null(mods.GetMod(apRounds));
            Assert.Null(mods.GetModItem(apRounds));

            // Creating a mod for weapon 1 and ammo 2 gives mod 2 with type -1 and qualifier 101,
            // and it sets weapon 1's ItemModFlag to 128.
            var created = mods.CreateMod(lowRifle, 2, "AP converter mod", null);
            Assert.Equal(new[] { 2, -1, 101, 128 }, new[] { created.Identifier, created.ItemType, created.QualifierId01, lowRifle.ItemModFlag });
            // The null prefix is stored as an empty string.
            Assert.Equal(string.Empty, created.Prefix);
            // Afterwards the ammo's mod is the same object that was created, and its new mod item
            // 302 carries the given name.
            Assert.Same(created, mods.GetMod(apRounds));
            Assert.Equal("AP converter mod", mods.GetModItem(apRounds).Name);
            Assert.Equal(302, mods.GetModItem(apRounds).Identifier);
        }

        [Fact]
        public void FlagModsMatchTheWeaponsFlagsUnlessOnlyAmmoModsAreWanted()
        {
            var itemMods = Table<ItemModMap, ItemMod>();
            // Mod 9 is active and its type includes bit 128. Mod 10 has bit 128 but is inactive.
            var flagMod = new ItemMod { Identifier = 9, IsActive = true, ItemType = 128 | 4 };
            itemMods.Add(flagMod);
            itemMods.Add(new ItemMod { Identifier = 10, IsActive = false, ItemType = 128 });
            var mods = new ItemModService(Table<WeaponMap, Weapon>(), Table<AmmoMap, Ammo>(), itemMods, Table<ItemMap, Item>());
            var rifle = new Weapon { Identifier = 3, ItemModId = 3, ItemModFlag = 128 };

            // A weapon with mod 3 and flag 128 gets mod 1 and the flag-matched mod 9, and inactive
            // mod 10 is left out. Asking only for ammo mods drops mod 9.
            Assert.Equal(new[] { 1, 9 }, mods.GetMods(rifle).Select(x => x.Identifier));
            Assert.Equal(new[] { 1 }, mods.GetMods(rifle, true).Select(x => x.Identifier));
            // Flag 2 shares no bit with either mod, so no mod is found.
            Assert.Empty(mods.GetMods(new Weapon { ItemModFlag = 2 }));
        }
    }
}

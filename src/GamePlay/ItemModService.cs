/*
 * Links ammo definitions to weapon modifier definitions and to the items that carry those
 * modifiers, working on the definition lists passed to the constructor. GetMod starts from an ammo
 * and walks to every active weapon that lists it. It turns the ammo's slot on each weapon into a
 * qualifier code and picks a matching ammo-only mod. GetModItem then looks up the item whose
 * Spec01 points at that mod. CreateMod writes new entries into the same lists using the same
 * conventions, so later lookups find them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.Enums;
using Ixsarix.Pegasus.Data.Extensions;

namespace Ixsarix.Pegasus.Game.GamePlay
{
    public class ItemModService
    {
        /// <summary>
        /// The lists are held by reference and not copied, so when CreateMod appends to the mod and
        /// item lists, the caller's lists grow too.
        /// </summary>
        private readonly List<Weapon> _weaponDefinitions;
        private readonly List<Ammo> _ammoDefinitions;
        private readonly List<ItemMod> _itemModDefinition;
        private readonly List<Item> _itemDefinition;

        public ItemModService(List<Weapon> weaponDefinitions, List<Ammo> ammoDefinitions, List<ItemMod> itemModDefinition, List<Item> itemDefinition)
        {
            _weaponDefinitions = weaponDefinitions;
            _ammoDefinitions = ammoDefinitions;
            _itemModDefinition = itemModDefinition;
            _itemDefinition = itemDefinition;
        }

        public ItemMod GetMod(Ammo ammo)
        {
            var weapons = GetWeaponsByAmmo(ammo);
            var itemMods = new List<ItemMod>();
            foreach (var weapon in weapons)
            {
                var slotId = GetAmmoSlotId(weapon, ammo);
                // Slots 1 to 8 map to qualifiers 100 to 107; for example, slot 3 gives 102.
                // CreateMod stores the same value in QualifierId01.
                var itemModQualifier = slotId + 100 - 1;
                itemMods.AddRange(GetMods(weapon, true).Where(x => x.QualifierId01 == itemModQualifier));
            }
            // Several weapons that share the ammo can yield the same mod. Repeats are dropped
            // under ItemMod's default equality, and the first remaining mod is returned, or null
            // when none matched.
            itemMods = itemMods.Distinct().ToList();
            return itemMods.FirstOrDefault();
        }

        /// <summary>
        /// Only active weapons count, and a weapon matches when the ammo sits in any of its eight
        /// ammo slots. ToList fixes the result at the time of the call.
        /// </summary>
        public IEnumerable<Weapon> GetWeaponsByAmmo(Ammo ammo)
        {
            return _weaponDefinitions.Where(x => x.IsActive && ( x.AmmoId01 == ammo.Identifier ||
                                                                 x.AmmoId02 == ammo.Identifier ||
                                                                 x.AmmoId03 == ammo.Identifier ||
                                                                 x.AmmoId04 == ammo.Identifier ||
                                                                 x.AmmoId05 == ammo.Identifier ||
                                                                 x.AmmoId06 == ammo.Identifier ||
                                                                 x.AmmoId07 == ammo.Identifier ||
                                                                 x.AmmoId08 == ammo.Identifier)).ToList();
        }

        public Item GetModItem(Ammo ammo)
        {
            var itemMod = GetMod(ammo);
            if (itemMod == null)
            {
                return null;
            }
            // Returns null when no active WeaponMod item has Spec01 set to the mod's identifier,
            // which is the link CreateMod writes.
            return _itemDefinition.FirstOrDefault(x => x.IsActive && x.ItemType == (int)ItemType.WeaponMod && x.Spec01 == itemMod.Identifier);
        }

        /// <summary>
        /// An ammo mod is tied to one weapon by storing that weapon's ItemModId, negated, as its
        /// ItemType. Unless ammoModsOnly is set, positive-typed mods whose ItemType shares a bit
        /// with the weapon's ItemModFlag also match.
        /// </summary>
        public List<ItemMod> GetMods(Weapon weapon, bool ammoModsOnly = false)
        {
            return _itemModDefinition.Where(x => x.IsActive &&
                                                 (x.ItemType == weapon.ItemModId * -1 || !ammoModsOnly &&
                                                 x.ItemType > 0 &&
                                                 (weapon.ItemModFlag & x.ItemType) != 0
                                                )).ToList();
        }

        /// <summary>
        /// Slots are checked in order, so if the ammo appears twice the lower slot wins. Returns 0
        /// when the weapon does not use the ammo at all.
        /// </summary>
        public int GetAmmoSlotId(Weapon weapon, Ammo ammo)
        {
            if (weapon.AmmoId01 == ammo.Identifier)
            {
                return 1;
            }
            if (weapon.AmmoId02 == ammo.Identifier)
            {
                return 2;
            }
            if (weapon.AmmoId03 == ammo.Identifier)
            {
                return 3;
            }
            if (weapon.AmmoId04 == ammo.Identifier)
            {
                return 4;
            }
            if (weapon.AmmoId05 == ammo.Identifier)
            {
                return 5;
            }
            if (weapon.AmmoId06 == ammo.Identifier)
            {
                return 6;
            }
            if (weapon.AmmoId07 == ammo.Identifier)
            {
                return 7;
            }
            if (weapon.AmmoId08 == ammo.Identifier)
            {
                return 8;
            }
            return 0;
        }

        public ItemMod CreateMod(Weapon weapon, int slotId, string itemModName, string itemModPrefix = "", int techLevel = 1, int traderLootGroupId = (int)ItemModType.MiscAmmo)
        {
            // A null prefix is stored as an empty string.
            itemModPrefix = itemModPrefix ?? string.Empty;
            var itemMod = _itemModDefinition.Create();
            var itemModItem = _itemDefinition.Create();

            // These writes change the passed weapon itself. Any earlier ItemModFlag bits are
            // replaced by 128, and ItemModId now equals the weapon's identifier, so GetMods with
            // ammoModsOnly matches the new mod's negated ItemType.
            weapon.ItemModFlag = 128; // specify that this weapon has a weapon modifier
            weapon.ItemModId = weapon.Identifier; // specify the identifier of the weapon to modify
            itemMod.ItemType = weapon.ItemModId * -1; // specify the identifier of the weapon to modify in negative format
            itemMod.Prefix = itemModPrefix;
            itemMod.NumberOfMods = 1;
            // Uses the same slot-to-qualifier mapping as GetMod; for example, slot 2 gives 101.
            itemMod.QualifierId01 = slotId + 100 - 1;
            itemMod.QualifierAdd01 = 1;
            itemMod.QualifierScale01 = 1;

            // Spec01 links the item to the mod, and GetModItem searches on this field.
            itemModItem.Spec01 = itemMod.Identifier;
            itemModItem.Name = itemModName;
            itemModItem.ItemType = (int)ItemType.WeaponMod;
            itemModItem.TechLevel = techLevel;
            itemModItem.Stackable = 1;
            itemModItem.Weight = 0.25f;
            itemModItem.BasePrice = 900;
            itemModItem.TextDescriptionId = 400;
            itemModItem.TraderGroupId = traderLootGroupId;
            itemModItem.LootGroupId = traderLootGroupId;
            itemModItem.Qualifier = 15;
            itemModItem.ModelId = 800;
            itemModItem.BitmapNumber = 11;
            itemModItem.BitmapIndex = 53;
            itemModItem.SizeX = 1;
            itemModItem.SizeY = 1;
            itemModItem.ItemFlags = 1;

            // Both entries are appended only after they are filled in, so later GetMod and
            // GetModItem calls on this service see them.
            _itemModDefinition.Add(itemMod);
            _itemDefinition.Add(itemModItem);

            Console.WriteLine(@"AmmoMod created: '{0}' - '{1}'", itemModItem.Name, itemModItem.Identifier);
            return itemMod;
        }
    }
}

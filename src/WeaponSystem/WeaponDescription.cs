/*
 * Wraps a Weapon with its item, icon, family and a list of damage information, and keeps the
 * linked records in step. Setting an item or family writes their identifiers back into the weapon.
 * The Add methods put ammo, direct damage or a shot into an existing slot of the list, each
 * checked against the weapon type, and then store the list length in AmmoIndex.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Contracts;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.Enums;
using Item = Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos.Item;

namespace Ixsarix.Pegasus.Game.WeaponSystem
{
    public class WeaponDescription
    {
        public WeaponDescription()
        {
            DamageInformation = new List<IHaveWeaponDamageInfo>();
        }

        public WeaponDescription(Weapon weapon)
        {
            DamageInformation = new List<IHaveWeaponDamageInfo>();

            Identifier = weapon.Identifier;
            Weapon = weapon;
            // The raw type number is cast to WeaponTypeIdentifier, and this value decides which
            // Add methods accept entries.
            WeaponType = (WeaponTypeIdentifier) weapon.WeaponType;
        }


        public Item Item { get; set; }
        public Bitmap Icon { get; set; }
        public List<IHaveWeaponDamageInfo> DamageInformation { get; set; }
        public int Identifier { get; set; }
        public Weapon Weapon { get; set; }
        public WeaponTypeIdentifier WeaponType { get; set; }
        public WeaponFamily Family { get; set; }

        /// <summary>
        /// The item's fields are filled from Weapon, so assign the weapon before calling this.
        /// </summary>
        public void SetItem(Item item)
        {
            if (Weapon != null) Weapon.ItemId = item.Identifier;
            Item = item;
            // Expect the item is the one which is selected.
            Item.Spec01 = Weapon.Identifier;
            Item.ItemType = 1; // Synchronize to be equipment = weapon.
            Item.TechLevel = Weapon.WeaponLevel;
        }

        public void SetWeapon(Weapon weapon)
        {
            // A null weapon leaves the current one in place; WeaponType is not re-derived here and
            // keeps its earlier value.
            if (weapon == null)
            {
                return;
            }

            Weapon = weapon;
            Identifier = weapon.Identifier;
        }

        public void SetFamily(WeaponFamily family)
        {
            if (family == null)
            {
                return;
            }

            Family = family;
            // Writes the family identifier into the current Weapon, so the weapon has to be
            // assigned before this call.
            Weapon.Family = family.Identifier;
        }

        public void AddAmmo(Ammo ammo, int index)
        {
            // Rifle, Staff, Psi and Shotgun weapons take shots instead, so ammo is accepted only
            // for the other types.
            if (WeaponType == WeaponTypeIdentifier.Rifle ||
                WeaponType == WeaponTypeIdentifier.Staff ||
                WeaponType == WeaponTypeIdentifier.Psi ||
                WeaponType == WeaponTypeIdentifier.Shotgun)
            {
                throw new InvalidOperationException("Weapon is not able to have ammo");
            }

            // The index must already exist in DamageInformation, or the List indexer throws
            // ArgumentOutOfRangeException. With three entries, AmmoIndex becomes 3 whichever index
            // was replaced.
            DamageInformation[index] = ammo;
            Weapon.AmmoIndex = DamageInformation.Count;
        }

        public void AddDamage(Damage damage, int index)
        {
            // Only Melee and AimingDevice weapons accept direct damage entries.
            if (WeaponType != WeaponTypeIdentifier.Melee &&
                WeaponType != WeaponTypeIdentifier.AimingDevice)
            {
                throw new InvalidOperationException("Weapon is not able to have direct damage");
            }

            DamageInformation[index] = damage;
            Weapon.AmmoIndex = DamageInformation.Count;
        }

        public void AddShot(Shot shot, int index)
        {
            if (WeaponType != WeaponTypeIdentifier.Rifle &&
                WeaponType != WeaponTypeIdentifier.Staff &&
                WeaponType != WeaponTypeIdentifier.Psi &&
                WeaponType != WeaponTypeIdentifier.Shotgun)
            {
                throw new InvalidOperationException("Weapon is not able to have a 'direct' shot");
            }

            DamageInformation[index] = shot;
            Weapon.AmmoIndex = DamageInformation.Count;
        }
    }
}

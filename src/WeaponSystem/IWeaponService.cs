/*
 * Declares the weapon-definition service: creating, cloning and committing weapons, families, ammo
 * and damage slots; reading ammo items, icons, shots and damage definitions; finding weapons by
 * ammo, shot or damage ids; and persisting. Creation and cloning return a WeaponDescription, and
 * Commit takes one and returns a Weapon. Several lookups accept a negative damage id in place of
 * an ammo or shot id, as their parameter names state.
 */
using System.Collections.Generic;
using System.Drawing;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Contracts;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.Enums;
using Ixsarix.Pegasus.Game.GamePlay;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using uneX.Hurricane.Attributes;

namespace Ixsarix.Pegasus.Game.WeaponSystem
{
    /// <summary>
    /// The attribute names WeaponService as the default implementation, with a single-instance
    /// lifetime.
    /// </summary>
    [DefaultImplementationIs(Type = typeof(WeaponService), InstanceType = InstanceType.SingleInstance)]
    public interface IWeaponService
    {
        /// <summary>
        /// Both int-keyed dictionaries, for ammo names and ammo mod prefixes, are optional and
        /// default to null.
        /// </summary>
        void CloneWeaponAmmoShotOrDamageInfo(Weapon weapon, Dictionary<int, string> ammoNames = null,
            Dictionary<int, string> ammoModPrefixes = null);

        void RenameWeaponsAmmo(Weapon weapon, Dictionary<int, string> ammoNames, Dictionary<int, string> ammoModPrefixes);
        Item GetAmmoItem(int ammoId);
        Bitmap GetAmmoIcon(int ammoId);
        /// <summary>
        /// The file system argument is optional and defaults to null.
        /// </summary>
        void Persist(IVirtualFileSystem virtualFileSystem = null);

        Weapon Commit(WeaponDescription weapon);

        WeaponDescription GetWeaponDescription(int weaponId);

        WeaponFamily CreateWeaponFamily(string name);

        WeaponDescription CreateWeapon(string name, int techLevel, WeaponTypeIdentifier weaponType, bool isAggressive);

        void SetClonedDamageInfo(Weapon weapon, int index, IHaveWeaponDamageInfo damageInfo);

        /// <summary>
        /// Clones by ammo, shot or damage id into a slot; the name defaults to empty, the prefix to
        /// null and noModCreation to false.
        /// </summary>
        IHaveWeaponDamageInfo CloneDamageInfo(Weapon weapon, int ammoShotOrDamageId, int slotId, string desiredAmmoName = "",
            string desiredAmmoModPrefix = null, bool noModCreation = false);

        /// <summary>
        /// Same as the overload above, but starts from an existing damage info instead of an id.
        /// </summary>
        IHaveWeaponDamageInfo CloneDamageInfo(Weapon weapon, IHaveWeaponDamageInfo damageInfo, int slotId, string desiredAmmoName = "", string desiredAmmoModPrefix = null, bool noModCreation = false);

        void SetAmmoName(Weapon weapon, int slotId, string desiredName, string ammoModPrefix = null);

        /// <summary>
        /// Two overloads, taking the source weapon either by id or as a Weapon.
        /// </summary>
        WeaponDescription CloneWeapon(int sourceWeaponId, string newName, int newTechLevel, bool isAggressive);
        WeaponDescription CloneWeapon(Weapon sourceWeapon, string newName, int newTechLevel, bool isAggressive);
        /// <summary>
        /// includeInactiveWeapons defaults to false.
        /// </summary>
        Weapon GetHighestWeaponOf(WeaponFamily family, bool includeInactiveWeapons = false);
        List<Weapon> GetWeaponsOfFamily(WeaponFamily family);
        List<Weapon> GetHighestWeapons();

        /// <param name="weapon">The weapon definition to set the the damage of</param>
        /// <param name="ammoShotOrDamageId">The damageId triggered by this weapon</param>
        /// <param name="damage">The damage value in raw engine format</param>
        void SetWeaponShotDamage(Weapon weapon, int ammoShotOrDamageId, double damage);

        IIxsarixDefinition GetDamageInformation(Weapon weapon, int ammoId);
        Damage GetDamageInformation(IIxsarixDefinition ammoOrDamageDefinition);

        Ammo GetAmmo(int ammoId);
        IEnumerable<Weapon> FindWeaponsByUnsortedAmmoSlotId(int ammoShotOrNegativeDamageId);
        IEnumerable<Weapon> FindWeaponsByShotOrNegativeDamageId(int shotOrNegativeDamageId);
        IEnumerable<Weapon> FindWeaponsByAmmoOrNegativeDamageId(int ammoOrNegativeDamageId);
        IEnumerable<Weapon> FindWeaponsBySharedDamage(int damageId);
        WeaponFamily GetFamily(Weapon weapon);
        /// <summary>
        /// Overload that addresses the damage through a DamageSlot instead of an id.
        /// </summary>
        void SetWeaponShotDamage(Weapon weapon, DamageSlot damageSlot, double damage);
        Shot GetShot(int shotId);
        /// <summary>
        /// Defaults are sound id 0, mass 10, radius 5 and speed 4000.
        /// </summary>
        void AttachCustomShot(Ammo ammo, CustomShotType customShotType, string frameAnimation, string hitAnimation, int soundId = 0, int mass = 10, int radius = 5, int speed = 4000);
        /// <summary>
        /// Two overloads, taking the weapon either as a Weapon or by its identifier.
        /// </summary>
        Item GetWeaponItem(Weapon weapon);
        Item GetWeaponItem(int weaponIdentifier);

    }
}

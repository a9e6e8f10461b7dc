/*
 * Declares the balancing operations over weapon definitions: auto-balancing by rule sets and
 * weapon families, damage lookups, weapon searches, writing shot damage, persisting, and checking
 * definitions for duplicates. It exposes the concrete damage, weapon and item-mod services rather
 * than their interfaces.
 */
using System;
using System.Collections.Generic;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Contracts;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Game.DamageSystem;
using Ixsarix.Pegasus.Game.WeaponSystem;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using uneX.Hurricane.Attributes;

namespace Ixsarix.Pegasus.Game.GamePlay
{
    /// <summary>
    /// The attribute names BalancingService as the default implementation, with a single-instance
    /// lifetime.
    /// </summary>
    [DefaultImplementationIs(Type = typeof(BalancingService), InstanceType = InstanceType.SingleInstance)]
    public interface IBalancingService
    {
        DamageCalculationService DamageService { get; }
        WeaponService WeaponService { get; }
        ItemModService ItemModService { get; }
        void DoAutoBalancing(AutoBalancingRuleSet autoBalancingRuleSet);
        double GetDamage(float healthpool, TimeSpan timespan, Weapon weapon, float reloadTimeInSeconds = 2.5f);
        /// <summary>
        /// By default the highest tech level is 120 and the modifier bounds are 0.1 and 1.0.
        /// </summary>
        float GetDamageModifierByTechLevel(float techLevel, int highestTechLevel = 120, float min = 0.1f, float max = 1.0f);

        void BalanceBasedOnHighestWeapons(AutoBalancingRuleSet autoBalancingRuleSet,
            Dictionary<WeaponFamily, WeaponFamilyRuleSet> families);
        /// <summary>
        /// Two overloads; the second takes the virtual file system to write to.
        /// </summary>
        void Persist();
        void Persist(IVirtualFileSystem virtualFileSystem);
        bool HasWeapon(string weaponName);
        List<Weapon> FindWeapons(string weaponName);
        IEnumerable<Weapon> FindWeaponsByWeaponsSharedDamage(Weapon weapon, int ammoShotOrDamageId);
        void SetWeaponShotDamage(Weapon weapon, int ammoShotOrDamageId, double damage);
        void ReArrangDamageByFamily(Weapon weapon);
        void ReOrganizeDamagesByFamilies(Dictionary<WeaponFamily, WeaponFamilyRuleSet> families);
        void ValidateDefinitions();
        void CheckDefinitions();

        /// <summary>
        /// Both duplicate checks accept any sequence of IIxsarixDefinition items; FindDuplicates
        /// gives its result as nested lists.
        /// </summary>
        bool HasDuplicates<T>(IEnumerable<T> enumerable) where T : IIxsarixDefinition;

        List<List<T>> FindDuplicates<T>(IEnumerable<T> enumerable) where T : IIxsarixDefinition;
    }
}

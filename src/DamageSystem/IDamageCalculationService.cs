using System;
using System.Collections.Generic;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Contracts;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using uneX.Hurricane.Attributes;

namespace Ixsarix.Pegasus.Game.DamageSystem
{
    /// <summary>
    /// Resolved as a single shared DamageCalculationService instance.
    /// </summary>
    [DefaultImplementationIs(Type = typeof(DamageCalculationService), InstanceType = InstanceType.SingleInstance)]
    public interface IDamageCalculationService
    {
        /// <summary>
        /// Returns total damage for a whole burst
        /// </summary>
        float GetTotalDamagePerShot(int weaponIdentifier, int ammoShotOrDamageId, float time = -1.0f);

        /// <summary>
        /// Returns total damage for a whole burst
        /// </summary>
        float GetTotalDamagePerShot(Weapon weapon, int ammoShotOrDamageId, float time = -1.0f, DetailedDamageInformation damageInformation = null);

        /// <summary>
        /// Returns total damage for a whole clip
        /// </summary>
        float GetTotalDamagePerClick(int weaponIdentifier, int ammoShotOrDamageId, float time = -1.0f);

        /// <summary>
        /// Returns total damage for a whole clip
        /// </summary>
        float GetTotalDamagePerClick(Weapon weapon, int ammoShotOrDamageId, float time = -1.0f);

        /// <summary>
        /// Bursts and shots per clip are separate because one burst can fire several shots.
        /// </summary>
        float GetBurstsPerClip(Weapon weapon);

        float GetShotsPerClip(Weapon weapon);

        /// <summary>
        /// Returns the damage caused over time within a given time
        /// </summary>
        float GetDamageOverTimeValue(int weaponIdentifier, int ammoShotOrDamageId, float time = -1.0f,
            DetailedDamageInformation detailedDamage = null);

        /// <summary>
        /// Returns the damage caused over time within a given time
        /// </summary>
        float GetDamageOverTimeValue(Weapon weapon, int ammoShotOrDamageId, float time = -1.0f,
            DetailedDamageInformation detailedDamage = null);

        /// <summary>
        /// Returns the damage caused by a single shot.
        /// </summary>
        float GetInstantDamageValue(int weaponIdentifier, int ammoShotOrDamageId,
            DetailedDamageInformation detailedDamage = null);

        /// <summary>
        /// Returns the damage caused by a single shot.
        /// </summary>
        float GetInstantDamageValue(Weapon weapon, int ammoShotOrDamageId,
            DetailedDamageInformation detailedDamage = null);

        IIxsarixDefinition GetDamageInformation(Weapon weapon, int ammoShotOrDamageId);
        /// <summary>
        /// The reload time in seconds defaults to 2.5 and is counted in the damage over the
        /// timespan.
        /// </summary>
        double GetDamage(float healthPool, TimeSpan timespan, Weapon weapon, float reloadTimeInSeconds = 2.5f);
        /// <summary>
        /// The reload time defaults to 2.5 seconds, the same as the timespan methods.
        /// </summary>
        TimeSpan GetTimeToReachDamage(int weaponIdentifier, int ammoShotOrDamageId, float damage, float reloadTime = 2.5f);
        Damage GetDamageDefinition(IIxsarixDefinition ammoOrDamageDefinition);
        List<Weapon> GetSimilarWeapons(Weapon weapon);
        /// <summary>
        /// This overload also takes an ammo, shot or damage id, as the damage methods do.
        /// </summary>
        List<Weapon> GetSimilarWeapons(Weapon weapon, int ammoShotOrDamageId);
        /// <summary>
        /// Shots, clips and total damage over a timespan all use the same 2.5 second reload
        /// default, so their results agree when the default is kept.
        /// </summary>
        float GetTotalDamagePerTimeSpan(Weapon weapon, int ammoDamageOrShotId, TimeSpan timespan, float reloadTimeInSeconds = 2.5f);
        float GetShotsFiredWithinTimeSpan(Weapon weapon, TimeSpan timespan, float reloadTimeInSeconds = 2.5f);
        float GetClipsUsedWithinTimeSpan(Weapon weapon, TimeSpan timespan, float reloadTimeInSeconds = 2.5f);
        TimeSpan GetTimeToReachDamage(Weapon weaponDefinition, int ammoShotOrDamageId, float damage, float reloadTime = 2.5f);
        /// <summary>
        /// Gives the per-entry breakdown behind the per-clip total instead of a single float.
        /// </summary>
        DetailedDamageInformation GetTotalDamageDetailPerClick(Weapon weapon, int ammoShotOrDamageId, float time = -1);
    }
}

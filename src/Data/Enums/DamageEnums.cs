/*
 * Enumerations used in damage handling: targets, zones, causes, hit effects and effect ids.
 */
namespace Ixsarix.Pegasus.Data.Enums
{
    public enum DamageTarget
    {
        /// <summary>
        /// Counted from 0, so PSI is 0 and Switcher is 10.
        /// </summary>
        PSI,
        KIN,
        DEX,
        PIERCING,
        EXPLOSIVES,
        FIRE,
        ACID,
        TOXIC,
        ELECTRO,
        CHEMICAL,
        Switcher
    }

    public enum DamageZone
    {
        Head,
        Body,
        Butt
    }

    /// <summary>
    /// DataExtensions.GetDamageCause gives PSI for weapon types 14 and 15 and Weapon for every
    /// other type.
    /// </summary>
    public enum DamageCause
    {
        Weapon,
        PSI
    }

    public enum DamageHitEffect
    {
        None,
        Blood,
        Sparks,
        Explosion
    }

    /// <summary>
    /// Health and Absorption share the values 3500 and 3501 with Effect3500 and Effect3501; the two
    /// enums are distinct types, so comparing them needs a cast.
    /// </summary>
    public enum DamageEffectTypeIdentifier
    {
        Health = 3500,
        Absorption = 3501
    }

    /// <summary>
    /// The effect ids the damage code lists; those without a known meaning are named by id.
    /// </summary>
    public enum PlayerTempEffectIdentifiers
    {
        /// <summary>
        /// None is 0, the value an unset field of this type holds.
        /// </summary>
        None = 0,
        Effect3500 = 3500,
        Effect3501 = 3501,
        Effect3503 = 3503,
        Effect3504 = 3504,
        Effect3505 = 3505,
        Effect3506 = 3506,
        Effect3507 = 3507,
        Effect4001 = 4001,
        Effect4002 = 4002,
        Effect4003 = 4003,
        Effect4004 = 4004,
        Effect4005 = 4005,
        Effect4006 = 4006,
        Effect4007 = 4007,
        Effect4008 = 4008,
        Effect4009 = 4009,
        Effect4010 = 4010,
        Effect4011 = 4011,
        Effect4012 = 4012,
        Effect4013 = 4013,
        Effect4014 = 4014,
        Effect4015 = 4015,
        Effect4016 = 4016,
        Effect4017 = 4017,
        Effect4018 = 4018,
        Effect4019 = 4019,
        Effect4020 = 4020,
        Effect4021 = 4021,
        Effect4022 = 4022,
        Effect4037 = 4037,
        Effect4038 = 4038
    }
}

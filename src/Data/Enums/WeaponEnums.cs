namespace Ixsarix.Pegasus.Data.Enums
{
    /// <summary>
    /// The weapon types whose slots hold shots instead of ammo.
    /// </summary>
    public enum WeaponType
    {
        Beam = 8,
        Missile = 9,
        Rocket = 10,
        MeleeRotate = 11
    }

    public enum WeaponTypeIdentifier
    {
        Melee = 6,
        Rifle = 8,
        Staff = 9,
        Psi = 10,
        Shotgun = 11,
        AimingDevice = 12
    }

    public enum AmmoShotType
    {
        Custom = 33
    }

    /// <summary>
    /// Types 0 to 7 carry effects; higher ones have none.
    /// </summary>
    public enum CustomShotType
    {
        Standard = 0,
        Explosive = 1,
        Burning = 2,
        Plain = 8
    }

    public enum ItemModType
    {
        MiscAmmo = 7
    }
}

namespace Ixsarix.Pegasus.Data.DefinitionDatabase.Contracts
{
    public interface IIxsarixDefinition
    {
        int Identifier { get; set; }
        bool IsActive { get; set; }
    }

    /// <summary>
    /// An entry a weapon slot can point at: ammo, shot or damage.
    /// </summary>
    public interface IHaveWeaponDamageInfo : IIxsarixDefinition
    {
    }
}

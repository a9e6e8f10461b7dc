/*
 * Holds one AMMO.DAT row, pointing at a damage entry and a shot entry by identifier.
 */
using Ixsarix.Pegasus.Data.DefinitionDatabase.Contracts;

namespace Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos
{
    public class Ammo : IxsarixDefinitionBase, IHaveWeaponDamageInfo
    {
        public int DamageId { get; set; }
        public int ShotId { get; set; }
        public int ShotType { get; set; }
    }
}

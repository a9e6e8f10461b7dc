/*
 * Holds one SHOT.DAT row: its damage entry by identifier, physical values, and two effect names as
 * text.
 */
using Ixsarix.Pegasus.Data.DefinitionDatabase.Contracts;

namespace Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos
{
    public class Shot : IxsarixDefinitionBase, IHaveWeaponDamageInfo
    {
        public int DamageId { get; set; }
        public int CustomType { get; set; }
        public int HitSound { get; set; }
        public int Mass { get; set; }
        public int Radius { get; set; }
        public int Speed { get; set; }
        /// <summary>
        /// A null name is written as an empty cell and reads back as an empty string.
        /// </summary>
        public string FrameFx { get; set; }
        public string HitFx { get; set; }
    }
}

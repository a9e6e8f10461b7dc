/*
 * Holds one WEAPONFAMILY.DAT row; ToString returns the Name, which may be null.
 */
namespace Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos
{
    public class WeaponFamily : IxsarixDefinitionBase
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}

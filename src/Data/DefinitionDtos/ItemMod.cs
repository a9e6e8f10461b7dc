/*
 * Holds one ITEMMOD.DAT row: an item type, a mod count, one qualifier with add and scale values,
 * and a text prefix.
 */
namespace Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos
{
    public class ItemMod : IxsarixDefinitionBase
    {
        public int ItemType { get; set; }
        public int NumberOfMods { get; set; }
        public int QualifierId01 { get; set; }
        public int QualifierAdd01 { get; set; }
        public int QualifierScale01 { get; set; }
        public string Prefix { get; set; }
    }
}

/*
 * Holds one ITEM.DAT row. The icon service uses BitmapNumber to pick the sheet and BitmapIndex to
 * pick the tile.
 */
namespace Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos
{
    public class Item : IxsarixDefinitionBase
    {
        public string Name { get; set; }
        public int ItemType { get; set; }
        public int Spec01 { get; set; }
        public int TechLevel { get; set; }
        public int Stackable { get; set; }
        public int BasePrice { get; set; }
        public int TextDescriptionId { get; set; }
        public int TraderGroupId { get; set; }
        public int LootGroupId { get; set; }
        public int Qualifier { get; set; }
        public int ModelId { get; set; }
        public int BitmapNumber { get; set; }
        public int BitmapIndex { get; set; }
        public int SizeX { get; set; }
        public int SizeY { get; set; }
        public int ItemFlags { get; set; }
        /// <summary>
        /// Weight is the only float column, so it is the only one written with the round-trip
        /// format.
        /// </summary>
        public float Weight { get; set; }
    }
}

/*
 * Returns an item's 32×32 icon as a new Bitmap, or null when the item, its sheet or its tile is
 * missing. GetImage reads the item table, finds the item by identifier, opens its sheet from the
 * file system and copies the tile pixel by pixel.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Maps;
using Ixsarix.Pegasus.IO.VirtualFileSystem;

namespace Ixsarix.Pegasus.Media.ItemImages
{
    public interface IItemImageExtractionService
    {
        Bitmap GetImage(int itemIdentifier);
    }

    /// <summary>
    /// Cuts an item's icon out of the sheet ICONS/{BitmapNumber}.PNG: 32×32 tiles numbered row by
    /// row from 0, the item's BitmapIndex naming its tile.
    /// </summary>
    public class ItemImageExtractionService : IItemImageExtractionService
    {
        private const int TileSize = 32;
        private readonly IVirtualFileSystem _virtualFileSystem;

        public ItemImageExtractionService(IVirtualFileSystem virtualFileSystem)
        {
            _virtualFileSystem = virtualFileSystem;
        }

        public Bitmap GetImage(int itemIdentifier)
        {
            // ITEM.DAT is read through a fresh database on every call, so each call parses the
            // whole table again.
            var item = new DefinitionDatabase<ItemMap, Item>().Get(_virtualFileSystem).FirstOrDefault(x => x.Identifier == itemIdentifier);
            var sheetPath = item == null ? null : string.Format("ICONS/{0}.PNG", item.BitmapNumber);
            if (sheetPath == null || !_virtualFileSystem.Exists(sheetPath))
            {
                return null;
            }

            using (var stream = _virtualFileSystem.OpenRead(sheetPath))
            using (var sheet = new Bitmap(stream))
            {
                var columns = sheet.Width / TileSize;
                // Only whole tiles count: a 100×70 sheet has 3 columns and 2 rows, so indexes 0 to
                // 5 are valid; the zero-column check also keeps the division below safe.
                if (item.BitmapIndex < 0 || columns == 0 || item.BitmapIndex >= columns * (sheet.Height / TileSize))
                {
                    return null;
                }

                // Index 4 on a 3-column sheet is column 1 of row 1, giving left 32 and top 32.
                var left = item.BitmapIndex % columns * TileSize;
                var top = item.BitmapIndex / columns * TileSize;
                // The tile is copied into its own bitmap because the sheet and its stream are
                // disposed when these using blocks end.
                var tile = new Bitmap(TileSize, TileSize);
                for (var y = 0; y < TileSize; y++)
                {
                    for (var x = 0; x < TileSize; x++)
                    {
                        tile.SetPixel(x, y, sheet.GetPixel(left + x, top + y));
                    }
                }
                return tile;
            }
        }
    }
}

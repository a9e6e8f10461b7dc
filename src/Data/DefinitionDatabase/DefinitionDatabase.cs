/*
 * Reads and writes one definition table in a virtual file system. The generic class gets the file
 * name from its map type and the text format from DefinitionTableConverter. The non-generic base
 * lets DefinitionService, which builds databases by reflection, hand out entries as
 * IxsarixDefinitionBase without knowing T.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Converter;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Maps;
using Ixsarix.Pegasus.IO.VirtualFileSystem;

namespace Ixsarix.Pegasus.Data.DefinitionDatabase
{
    public abstract class DefinitionDatabase
    {
        public abstract IEnumerable<IxsarixDefinitionBase> GetAsBase(IVirtualFileSystem virtualFileSystem);
    }

    /// <summary>
    /// One table in a file system, in the file its map names; a missing file reads as empty.
    /// </summary>
    public class DefinitionDatabase<TMap, T> : DefinitionDatabase
        where TMap : IDefinitionMap, new()
        where T : IxsarixDefinitionBase, new()
    {
        /// <summary>
        /// Each database creates its own map instance; only its FileName is used.
        /// </summary>
        private readonly TMap _map = new TMap();

        public IEnumerable<T> Get(IVirtualFileSystem virtualFileSystem)
        {
            if (!virtualFileSystem.Exists(_map.FileName))
            {
                return new List<T>();
            }

            // Disposing the reader also closes the stream; a UTF-8 byte order mark at the start is
            // skipped.
            using (var reader = new StreamReader(virtualFileSystem.OpenRead(_map.FileName), Encoding.UTF8))
            {
                return DefinitionTableConverter.Read<T>(reader.ReadToEnd());
            }
        }

        public void Build(IVirtualFileSystem virtualFileSystem, IEnumerable<T> entries)
        {
            // Writes UTF-8 without a byte order mark, handing the whole file to the file system's
            // Write in one call.
            virtualFileSystem.Write(_map.FileName, new UTF8Encoding(false).GetBytes(DefinitionTableConverter.Write(entries)));
        }

        public override IEnumerable<IxsarixDefinitionBase> GetAsBase(IVirtualFileSystem virtualFileSystem)
        {
            return Get(virtualFileSystem).Cast<IxsarixDefinitionBase>();
        }
    }
}

/*
 * Caches each table's entries by file system and entry type, so a table is read and parsed once
 * and later calls get the same list. On a miss it resolves the map and database through
 * DefinitionService and stores the result under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using uneX.Hurricane.Attributes;

namespace Ixsarix.Pegasus.Data.DefinitionDatabase
{
    public interface IDefinitionPoolService
    {
        /// <summary>
        /// The entries of T's table, read once per file system; null means the registered one.
        /// </summary>
        IEnumerable<T> GetEntries<T>(IVirtualFileSystem virtualFileSystem = null) where T : IxsarixDefinitionBase;
    }

    [DefaultImplementationOf(Type = typeof(IDefinitionPoolService), InstanceType = InstanceType.SingleInstance)]
    public class DefinitionPoolService : IDefinitionPoolService
    {
        private readonly IVirtualFileSystem _virtualFileSystem;
        private readonly DefinitionService _definitionService = new DefinitionService();
        /// <summary>
        /// Tuple keys compare the file system with Equals, so two FolderVirtualFileSystem instances
        /// over the same folder are separate entries.
        /// </summary>
        private readonly Dictionary<Tuple<IVirtualFileSystem, Type>, object> _pool = new Dictionary<Tuple<IVirtualFileSystem, Type>, object>();

        public DefinitionPoolService(IVirtualFileSystem virtualFileSystem)
        {
            _virtualFileSystem = virtualFileSystem;
        }

        public IEnumerable<T> GetEntries<T>(IVirtualFileSystem virtualFileSystem = null) where T : IxsarixDefinitionBase
        {
            var key = Tuple.Create(virtualFileSystem ?? _virtualFileSystem, typeof(T));
            // The lookup and the load happen under the same lock, so concurrent callers asking for
            // the same table read the file once.
            lock (_pool)
            {
                object entries;
                if (!_pool.TryGetValue(key, out entries))
                {
                    // If no map declares exactly T, GetMapByDtoType returns null and
                    // GetDefinitionDatabaseByMap throws NullReferenceException.
                    var database = _definitionService.GetDefinitionDatabaseByMap(_definitionService.GetMapByDtoType(typeof(T)));
                    entries = database.GetAsBase(key.Item1).Cast<T>().ToList();
                    _pool[key] = entries;
                }
                // The cached list itself is returned, so a caller that casts it back and changes
                // it changes what later calls see.
                return (List<T>)entries;
            }
        }
    }
}

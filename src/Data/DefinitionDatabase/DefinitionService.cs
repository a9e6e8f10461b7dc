/*
 * Resolves a definition table at run time: it finds the map class for an entry type, then builds
 * the matching generic DefinitionDatabase.
 */
using System;
using System.Linq;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Maps;

namespace Ixsarix.Pegasus.Data.DefinitionDatabase
{
    public class DefinitionService
    {
        public IDefinitionMap GetMapByDtoType(Type dtoType)
        {
            // Scans the map interface's assembly, creating concrete map types until one's DtoType
            // equals dtoType exactly; subclasses don't match, and no match gives null.
            return typeof(IDefinitionMap).Assembly.GetTypes()
                .Where(x => !x.IsAbstract && typeof(IDefinitionMap).IsAssignableFrom(x))
                .Select(x => (IDefinitionMap)Activator.CreateInstance(x))
                .FirstOrDefault(x => x.DtoType == dtoType);
        }

        public DefinitionDatabase GetDefinitionDatabaseByMap(IDefinitionMap map)
        {
            // The map and DTO types must satisfy DefinitionDatabase's new() and base-class
            // constraints, or MakeGenericType throws ArgumentException.
            var databaseType = typeof(DefinitionDatabase<,>).MakeGenericType(map.GetType(), map.DtoType);
            return (DefinitionDatabase)Activator.CreateInstance(databaseType);
        }
    }
}

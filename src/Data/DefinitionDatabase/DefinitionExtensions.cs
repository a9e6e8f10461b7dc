using System.Collections.Generic;
using System.Linq;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Contracts;
using uneX.Hurricane.Extensions;

namespace Ixsarix.Pegasus.Data.DefinitionDatabase.Extensions
{
    public static class DefinitionExtensions
    {
        /// <summary>
        /// The highest identifier plus one, or 1 for an empty list.
        /// </summary>
        public static int FindLastFreeId<T>(this IEnumerable<T> entries) where T : IIxsarixDefinition
        {
            return entries.Any() ? entries.Max(x => x.Identifier) + 1 : 1;
        }

        /// <summary>
        /// A copy with a free identifier of the list; it is not added to the list.
        /// </summary>
        public static T Clone<T>(this T entry, List<T> entries) where T : IxsarixDefinitionBase, new()
        {
            if (entry == null)
            {
                return null;
            }

            var clone = new T();
            entry.CopyPropertiesTo(clone);
            clone.Identifier = entries.FindLastFreeId();
            return clone;
        }
    }
}

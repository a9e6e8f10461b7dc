using System.Collections.Generic;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Extensions;
using Ixsarix.Pegasus.Data.Enums;

namespace Ixsarix.Pegasus.Data.Extensions
{
    public static class DataExtensions
    {
        /// <summary>
        /// A new active entry with a free identifier of the list; the caller adds it.
        /// </summary>
        public static T Create<T>(this List<T> entries) where T : IxsarixDefinitionBase, new()
        {
            return new T { Identifier = entries.FindLastFreeId(), IsActive = true };
        }

        /// <summary>
        /// The psi weapon types 14 and 15 deal psi damage.
        /// </summary>
        public static DamageCause GetDamageCause(this Weapon weapon)
        {
            return weapon.WeaponType == 14 || weapon.WeaponType == 15 ? DamageCause.PSI : DamageCause.Weapon;
        }
    }
}

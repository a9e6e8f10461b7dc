/*
 * Gives every definition entry an identifier and an active flag, which the table converter writes
 * as the first two columns.
 */
using Ixsarix.Pegasus.Data.DefinitionDatabase.Contracts;

namespace Ixsarix.Pegasus.Data.DefinitionDatabase
{
    public abstract class IxsarixDefinitionBase : IIxsarixDefinition
    {
        public int Identifier { get; set; }
        public bool IsActive { get; set; }
    }
}

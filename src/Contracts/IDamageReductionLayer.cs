/*
 * Declares one step of damage reduction, which takes a weapon, a damage definition and a breakdown
 * and returns the damage left.
 */
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Game.DamageSystem;

namespace Ixsarix.Pegasus.Game.Contracts
{
    public interface IDamageReductionLayer
    {
        float GetRemainingDamage(Weapon weapon, Damage damage, DetailedDamageInformation detailedDamageInformation);
    }
}

/*
 * A character armor damage reduction layer that applies no reduction. The constructor ignores its
 * simulation object, and GetRemainingDamage returns the detailed damage total as it is.
 */
using Ixsarix.Pegasus.Data.DataBlob;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Game.Contracts;
using Ixsarix.Pegasus.Game.DamageSystem;
using uneX.Hurricane;

namespace Ixsarix.Pegasus.Game.GamePlay.Simulation
{
    public class CharacterArmorReductionLayer : IDamageReductionLayer
    {
        public CharacterArmorReductionLayer(IBalancingSimulationObject simulationObject)
        {
        }

        public float GetRemainingDamage(Weapon weapon, Damage damage, DetailedDamageInformation detailedDamageInformation)
        {
            // Neither the weapon nor the damage argument is consulted.
            return detailedDamageInformation.GetTotalDamage();
        }
    }
}

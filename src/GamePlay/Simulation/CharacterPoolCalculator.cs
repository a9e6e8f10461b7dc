/*
 * Computes a simulated character's health, stamina and psi pool sizes by scaling a fixed base for
 * each pool with a factor that the action mod service derives from the character's skills. The
 * service is fetched once from the IoC container in the constructor. Each getter reads the skill
 * provider from the balancing simulation object at the time it is called.
 */
using Ixsarix.Pegasus.Data.DataBlob;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Game.Contracts;
using uneX.Hurricane;

namespace Ixsarix.Pegasus.Game.GamePlay.Simulation
{
    public class CharacterPoolCalculator : ICharacterPoolCalculator
    {
        private readonly IBalancingSimulationObject _balancingSimulationObject;

        private IActionModService _actionModService;
        
        private const float FCS_HEALTHPOOL_BASE = 1200;
        private const float FCS_STAMINAPOOL_BASE = 300;
        private const float FCS_PSIPOOL_BASE = 400;

        public CharacterPoolCalculator(IBalancingSimulationObject balancingSimulationObject)
        {
            _balancingSimulationObject = balancingSimulationObject;
            _actionModService = IoC.Get<IActionModService>(false);
        }

        public float GetHealth()
        {
            // For example, a factor of 1.5 gives 1200 × 1.5 = 1800 health.
            return FCS_HEALTHPOOL_BASE * _actionModService.GetFactor(1, _balancingSimulationObject.CharacterSkillInformationProvider, 75f, null);
        }

        public float GetStamina()
        {
            return FCS_STAMINAPOOL_BASE * _actionModService.GetFactor(2, _balancingSimulationObject.CharacterSkillInformationProvider, 75f, null);
        }

        public float GetPsiPool()
        {
            return FCS_PSIPOOL_BASE * _actionModService.GetFactor(3, _balancingSimulationObject.CharacterSkillInformationProvider, 75f, null);
        }
    }
}

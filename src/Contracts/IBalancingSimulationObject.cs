/*
 * Describes a simulated character for balancing, with settable health, stamina, psi pool and
 * world, and read-only skills and class.
 */
using Ixsarix.Pegasus.Data.Enums;

namespace Ixsarix.Pegasus.Game.Contracts
{
    public interface IBalancingSimulationObject
    {
        float Health { get; set; }
        float Stamina { get; set; }
        float PsiPool { get; set; }
        int World { get; set; }
        ICharacterSkillInformationProvider CharacterSkillInformationProvider { get; }
        CharacterClass Class { get; }
    }
}

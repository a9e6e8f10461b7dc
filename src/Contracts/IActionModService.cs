/*
 * Declares a service that turns an action-mod identifier and a character's skills into a float
 * factor.
 */
using Ixsarix.Pegasus.IO.VirtualFileSystem;

namespace Ixsarix.Pegasus.Game.Contracts
{
    public interface IActionModService
    {
        float GetFactor(int actionModIdentifier, ICharacterSkillInformationProvider informationProvider, float skillLevelOverride = 75.0f, IVirtualFileSystem virtualFileSystem = null);
    }
}

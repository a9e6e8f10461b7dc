/*
 * Declares lookups of a character's sub-skill and main-skill levels by integer identifier.
 */
namespace Ixsarix.Pegasus.Game.Contracts
{
    public interface ICharacterSkillInformationProvider
    {
        int GetSubSkillLevel(int identifier);
        int GetMainSkillLevel(int identifier);
    }
}

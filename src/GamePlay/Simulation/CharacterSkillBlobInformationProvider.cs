/*
 * Answers skill-level queries for one character. The constructor parses a serialized character
 * blob once through the IoC-provided blob reader, and each query then searches the parsed skill
 * lists.
 */
using System.Linq;
using uneX.Hurricane;
using Ixsarix.Pegasus.Data.DataBlob;
using Ixsarix.Pegasus.Game.Contracts;

namespace Ixsarix.Pegasus.Game.GamePlay.Simulation
{
    public class CharacterSkillBlobInformationProvider : ICharacterSkillInformationProvider
    {
        private readonly CharacterBlobInformation _characterBlobInformation;

        public CharacterSkillBlobInformationProvider(byte[] data)
        {
            _characterBlobInformation = IoC.Get<ICharacterBlobReader>(false).Read(data, true);
        }

        /// <summary>
        /// Returns the level of the first sub skill whose Index equals identifier. A skill missing
        /// from the blob reads as level 0 rather than raising an error.
        /// </summary>
        public int GetSubSkillLevel(int identifier)
        {
            var subSkill = _characterBlobInformation.SubSkills.SubSkills.FirstOrDefault(x => x.Index == identifier);
            if (subSkill == null)
            {
                return 0;
            }
            return subSkill.Level;
        }

        /// <summary>
        /// Main skills follow the same rule: the first entry matching by Index wins, and a missing
        /// skill gives 0.
        /// </summary>
        public int GetMainSkillLevel(int identifier)
        {
            var skill = _characterBlobInformation.Skills.Skills.FirstOrDefault(x => x.Index == identifier);
            if (skill == null)
            {
                return 0;
            }
            return skill.Level;
        }
    }
}

/*
 * Holds a decoded character blob: main skills and sub skills, each a list of index and level pairs
 * wrapped in its own class.
 */
using System.Collections.Generic;

namespace Ixsarix.Pegasus.Data.DataBlob
{
    public class CharacterBlobInformation
    {
        public CharacterSkills Skills { get; set; }
        public CharacterSubSkills SubSkills { get; set; }
    }

    public class CharacterSkills
    {
        public List<CharacterSkillEntry> Skills { get; set; }
    }

    public class CharacterSubSkills
    {
        public List<CharacterSkillEntry> SubSkills { get; set; }
    }

    public class CharacterSkillEntry
    {
        public int Index { get; set; }
        public int Level { get; set; }
    }
}

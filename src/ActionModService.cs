/*
 * Computes a multiplier for an action mod from a character's skill levels. It finds the ActionMod
 * entry by identifier in the definition pool and walks its first Nom numbered Target/Factor pairs.
 * Each target is mapped to a sub skill or main skill, and that skill's level becomes a value that
 * is weighted by the paired factor and summed. Base is then added and the total clamped.
 */
using System;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using uneX.Hurricane;
using uneX.Hurricane.Attributes;
using System.Linq;
using System.Reflection;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Game.Contracts;
using Ixsarix.Pegasus.IO.VirtualFileSystem;

namespace Ixsarix.Pegasus.Game
{
    [DefaultImplementationOf(Type = typeof(IActionModService), InstanceType = InstanceType.PerTessRequest)]
    public class ActionModService : IActionModService
    {
        private readonly IDefinitionPoolService _poolService;

        public ActionModService()
        {
            _poolService = IoC.Get<IDefinitionPoolService>(false);
        }

        public float GetFactor(int actionModIdentifier, ICharacterSkillInformationProvider informationProvider, float skillLevelOverride = 75f, IVirtualFileSystem virtualFileSystem = null)
        {
            var result = 0f;


            var actionMod = _poolService.GetEntries<ActionMod>(virtualFileSystem).FirstOrDefault(x => x.Identifier == actionModIdentifier);
            for (var i = 0; i < actionMod.Nom; i++)
            {
                float skillValue = 0;
                // Slot i reads the properties Target{i+1} and Factor{i+1}, which must exist as int
                // and float or the lookup and casts below fail.
                var targetInfo = actionMod.GetType().GetProperty($"Target{i + 1}");
                var factorInfo = actionMod.GetType().GetProperty($"Factor{i + 1}");
                var target = (int)targetInfo.GetValue(actionMod, null);
                var factor = (float)factorInfo.GetValue(actionMod, null);

                // Targets below 1000 name sub skills, 1000 to 1999 name main skills with 1000
                // subtracted, and 2000 or above add nothing.
                if (target < 1000)
                {
                    var subSkillIdentifier = target;
                    var subSkillLevel = informationProvider.GetSubSkillLevel(subSkillIdentifier);

                    // Up to the override, the level scales linearly to 0.7 (37.5 of 75 gives 0.35)
                    // and negative levels count as 0. Above it, 0.3 times (excess/32)^0.666 is
                    // added, so an excess of 32 gives 1.0.
                    if (subSkillLevel > skillLevelOverride)
                    {
                        var excessLevel = subSkillLevel - skillLevelOverride;
                        skillValue = 0.7f + 0.3f * (float)Math.Pow(excessLevel / 32f, 0.666f);
                    }
                    else
                    {
                        skillValue = 0.7f * (Math.Max(0, subSkillLevel) / skillLevelOverride);
                    }

                    result += skillValue * factor;
                }
                else if (target < 2000)
                {
                    var mainSkillIdentifier = target - 1000;
                    var mainSkillLevel = informationProvider.GetMainSkillLevel(mainSkillIdentifier);

                    if (mainSkillLevel > skillLevelOverride)
                    {
                        var excessLevel = mainSkillLevel - skillLevelOverride;
                        skillValue = 0.7f + 0.3f * (float)Math.Pow(excessLevel / 32f, 0.666f);
                    }
                    else
                    {
                        skillValue = 0.7f * Math.Max(0, mainSkillLevel) / skillLevelOverride;
                    }

                    result += skillValue * factor;
                }
            }
            var totalFactor = result + actionMod.Base;
            // Keeps the total within 0.001 to 2, so the multiplier is never zero or negative.
            if (totalFactor > 2f)
                totalFactor = 2f;
            if (totalFactor < 0.001f)
                totalFactor = 0.001f;
            return totalFactor;
        }
    }
}

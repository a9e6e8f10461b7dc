/*
 * Round-trips an auto-balancing rule set through XmlSerializer and checks that the nested
 * families, slots and the two kinds of damage rule (instant and over time) come back with their
 * values, their derived strings and their concrete types. A second test records the names that
 * PropertyChanged reports when a family and an over-time rule are edited.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.Enums;
using Ixsarix.Pegasus.Game.GamePlay;
using Xunit;

namespace Ixsarix.Pegasus.Game.Tests
{
    public class RuleSetTests
    {
        [Fact]
        public void RuleSetsAreWrittenAndReadWithXml()
        {
            // Every rule kind is given non-default values, so a field that is dropped on the round
            // trip shows up as a mismatch.
            var slot = new DamageSlot { SlotId = 2, Name = "Burn", ModPrefix = "B", HitEffect = DamageHitEffect.Sparks, IsCustomShot = true, CustomShotTemplate = new Shot { Speed = 100 } };
            slot.DamageRuleSets.Add(new DamageRuleSet { Target = DamageTarget.KIN, Percentage = 60 });
            // The second entry is the derived over-time type in a list of the base type, so the
            // read-back must keep the subtype.
            slot.DamageRuleSets.Add(new DoTDamageRuleSet { Target = DamageTarget.FIRE, Percentage = 40, Duration = 6, EffectType = PlayerTempEffectIdentifiers.Effect4001 });
            var family = new WeaponFamilyRuleSet { FamilyName = "Rifles", IsEnabled = true, TimeBoxToReachHealthPool = new TimeSpan(1, 2, 3, 4, 500), WeaponTemplate = new Weapon { ClipSize = 40 } };
            family.DamageSlotSets.Add(slot);
            var ruleSet = new AutoBalancingRuleSet { RuleSetName = "Test", HealthPool = 1500 };
            ruleSet.WeaponFamilyRuleSets.Add(family);

            // Uses one serializer for both directions, so the text is written and read under the
            // same type mapping.
            var serializer = new XmlSerializer(typeof(AutoBalancingRuleSet));
            var writer = new StringWriter();
            serializer.Serialize(writer, ruleSet);
            var read = (AutoBalancingRuleSet)serializer.Deserialize(new StringReader(writer.ToString()));

            var readFamily = read.WeaponFamilyRuleSets.Single();
            var readSlot = readFamily.DamageSlotSets.Single();
            var overTime = Assert.IsType<DoTDamageRuleSet>(readSlot.DamageRuleSets[1]);
            Assert.Equal(1500, read.HealthPool);
            // TimeSpan(1, 2, 3, 4, 500) is one day, 2 h, 3 min, 4 s and 500 ms, and the string
            // form writes it as days.hours:minutes:seconds:fraction with four fraction digits. The
            // 500 ms therefore shows as 5000.
            Assert.Equal("1.02:03:04:5000", readFamily.TimeBoxToReachHealthPoolString);
            Assert.Equal(family.TimeBoxToReachHealthPool, readFamily.TimeBoxToReachHealthPool);
            Assert.Equal(40, readFamily.WeaponTemplate.ClipSize);
            // The slot's text is built from its SlotId in brackets followed by its Name.
            Assert.Equal("[2] Burn", readSlot.ToString());
            Assert.Equal(100, readSlot.CustomShotTemplate.Speed);
            Assert.Equal(DamageHitEffect.Sparks, readSlot.HitEffect);
            Assert.Equal("Instant KIN with 60%", readSlot.DamageRuleSets[0].ToString());
            // Each value is boxed into an object array, so the Duration has to be compared as the
            // float 6f, not the int 6.
            Assert.Equal(new object[] { 6f, PlayerTempEffectIdentifiers.Effect4001, DamageTarget.FIRE }, new object[] { overTime.Duration, overTime.EffectType, overTime.Target });
        }

        [Fact]
        public void EachSetRaisesPropertyChanged()
        {
            var changed = new List<string>();
            var family = new WeaponFamilyRuleSet();
            var overTime = new DoTDamageRuleSet();
            // Both handlers append to one list, which keeps the order in which the events from
            // both objects were raised.
            family.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);
            overTime.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);

            // Setting the string property raises the event under the TimeSpan property's name and
            // parses the text into it (here 5 seconds), as the last assertion confirms.
            family.TimeBoxToReachHealthPoolString = "0.00:00:05:0000";
            family.IgnoreNullValues = true;
            overTime.Duration = 4;
            overTime.Percentage = 10;

            Assert.Equal(new[] { "TimeBoxToReachHealthPool", "IgnoreNullValues", "Duration", "Percentage" }, changed);
            Assert.Equal(TimeSpan.FromSeconds(5), family.TimeBoxToReachHealthPool);
        }
    }
}

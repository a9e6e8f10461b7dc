/*
 * Tests DynamicUpdaterService. Compare finds the entries that differ between the sample and a copy
 * with one weapon and one ammo changed. Update sends those changes through the stub
 * DynamicUpdater. The stub's SENT lines and the service's status lines are captured by swapping
 * Console.Out.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Maps;
using Ixsarix.Pegasus.Game.DynamicUpdating;
using Ixsarix.Pegasus.Interop.Dtos;
using Xunit;

namespace Ixsarix.Pegasus.Game.Tests
{
    public class DynamicUpdaterTests
    {
        /// <summary>
        /// Changes the third weapon row's ShotGap and the first ammo row's DamageId in a copy,
        /// rebuilds both tables, and compares the sample with the copy.
        /// </summary>
        private static System.Collections.Generic.HashSet<CompareData> Changes()
        {
            var changed = TestData.Copy();
            var weapons = new DefinitionDatabase<WeaponMap, Weapon>();
            var ammo = new DefinitionDatabase<AmmoMap, Ammo>();
            var weaponTable = weapons.Get(changed).ToList();
            var ammoTable = ammo.Get(changed).ToList();
            weaponTable[2].ShotGap = 0.3f;
            ammoTable[0].DamageId = 11;
            weapons.Build(changed, weaponTable);
            ammo.Build(changed, ammoTable);

            return new DynamicUpdaterService().Compare(TestData.FileSystem, changed);
        }

        /// <summary>
        /// Captures everything written to the console during Update. The finally block puts the
        /// console back even when Update throws, which the timeout test relies on.
        /// </summary>
        private static string Update(string password, System.Collections.Generic.HashSet<CompareData> changes)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // The stub ignores the loopback endpoint and port and logs in when both user name
                // and password are non-empty.
                new DynamicUpdaterService().Update("balancer", password, IPAddress.Loopback, changes);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void CompareFindsTheChangedEntries()
        {
            // Ordering by DTO type name gives a fixed order, ammo first then weapon, because a
            // HashSet has none.
            var changes = Changes().OrderBy(x => x.MarshallDtoType.Name).ToList();

            Assert.Equal(new[] { typeof(AmmoUpdateDto), typeof(WeaponUpdateDto) }, changes.Select(x => x.MarshallDtoType));
            // Identifiers 1 and 3 are the rows changed in Changes. Source keeps damage 10 and
            // target holds 11, and every change carries version 42.
            Assert.Equal(new[] { 1, 3 }, changes.Select(x => x.TargetDefinitionDto.Identifier));
            Assert.Equal(11, ((Ammo)changes[0].TargetDefinitionDto).DamageId);
            Assert.Equal(10, ((Ammo)changes[0].SourceDefinitionDto).DamageId);
            Assert.All(changes, x => Assert.Equal(42, x.Version));
        }

        [Fact]
        public void UpdateSendsTheChangesToTheServer()
        {
            var output = Update("secret", Changes());

            Assert.Contains("Connected", output);
            Assert.Contains("SERVER ACCESS: Updater - Authorized: True", output);
            Assert.Contains("SERVER VERSION: 42", output);
            // Each SENT line comes from the stub's SendChanges and gives the map name, DTO name,
            // identifier and version.
            Assert.Contains("SENT: WeaponMarshalMap WeaponUpdateDto 3 42", output);
            Assert.Contains("SENT: AmmoMarshalMap AmmoUpdateDto 1 42", output);
        }

        [Fact]
        public void UpdateWithoutLoginTimesOut()
        {
            // An empty change set writes nothing at all, not even the connection lines.
            Assert.Equal(string.Empty, Update("secret", new System.Collections.Generic.HashSet<CompareData>()));
            // With an empty password, the stub refuses the login and never becomes ready, and
            // Update is expected to end with TimeoutException.
            Assert.Throws<TimeoutException>(() => Update(string.Empty, Changes()));
        }
    }
}

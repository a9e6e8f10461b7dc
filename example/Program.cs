/*
 * Balances the sample tables and writes the result. It opens a file system on the data folder next
 * to the executable as the source and another on the output folder as the target. It deserializes
 * the rule set from ruleset.xml with XmlSerializer, runs DoAutoBalancing with it, and then calls
 * Persist.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Ixsarix.Pegasus.Game.GamePlay;
using Ixsarix.Pegasus.IO.VirtualFileSystem;

namespace Ixsarix.Pegasus.Game.Example
{
    /// <summary>
    /// Balances the sample data by its rule set and writes the tables to the folder given.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            var source = new FolderVirtualFileSystem(dataFolder);
            // With no argument the output goes to "balanced", which FolderVirtualFileSystem
            // resolves against the current working directory, not against the executable's folder.
            var target = new FolderVirtualFileSystem(args.Length > 0 ? args[0] : "balanced");

            AutoBalancingRuleSet ruleSet;
            // The rule set is read straight from disk rather than through the source file system,
            // so a missing ruleset.xml throws FileNotFoundException here.
            using (var stream = File.OpenRead(Path.Combine(dataFolder, "ruleset.xml")))
            {
                ruleSet = (AutoBalancingRuleSet)new XmlSerializer(typeof(AutoBalancingRuleSet)).Deserialize(stream);
            }

            var balancingService = new BalancingService(source, target);
            balancingService.DoAutoBalancing(ruleSet);
            balancingService.Persist();
        }
    }
}

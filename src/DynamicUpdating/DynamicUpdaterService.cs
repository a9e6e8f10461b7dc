/*
 * Finds definition records whose active entries differ between two virtual file systems, then
 * pushes the changed target values to a remote updater API. The constructor loads one instance of
 * every IIxsarixDefinition and IDynamicUpdaterMarshalMap type. Compare pairs definition types with
 * marshal-map DTO types and loads each definition database from both file systems. It yields a
 * CompareData for every identifier present in both whose properties differ. Update logs in with a
 * DynamicUpdater, groups those records by DTO type, copies each target record into a fresh DTO and
 * sends them one at a time through the matching marshal map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Contracts;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Converter;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Interop.Dtos;
using Ixsarix.Pegasus.Interop.EventArgs;
using Ixsarix.Pegasus.Interop.Maps;
using Ixsarix.Pegasus.Interop.Wrapper;
using Ixsarix.Pegasus.IO.ProtectionSystem;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using uneX.Hurricane.Extensions;

namespace Ixsarix.Pegasus.Game.DynamicUpdating
{
    /// <summary>
    /// Holds the discovered definition and marshal-map instances; both sets are filled once in the
    /// constructor and only read afterwards.
    /// </summary>
    public class DynamicUpdaterService
    {
        private readonly HashSet<IDynamicUpdaterMarshalMap> _marshalMapInstances;
        private readonly HashSet<IIxsarixDefinition> _ixsarixDefinitionInstances;

        public DynamicUpdaterService()
        {
            Console.ForegroundColor = ConsoleColor.DarkGray;

            // Start runs before LoadedTypeInstances is read, and the instances are put into the
            // set before the loader is disposed.
            using (var loader = new uneX.Hurricane.InterOp.Reflection.TypeActivator<IIxsarixDefinition>())
            {
                loader.Start();
                _ixsarixDefinitionInstances = new HashSet<IIxsarixDefinition>(loader.LoadedTypeInstances);
            }

            using (var loader2 = new uneX.Hurricane.InterOp.Reflection.TypeActivator<IDynamicUpdaterMarshalMap>())
            {
                loader2.Start();
                _marshalMapInstances = new HashSet<IDynamicUpdaterMarshalMap>(loader2.LoadedTypeInstances);
            }

            Console.ResetColor();
        }

        public HashSet<CompareData> Compare(IVirtualFileSystem sourceVirtualFileSystem, IVirtualFileSystem targetVirtualFileSystem)
        {
            Console.ForegroundColor = ConsoleColor.DarkGray;

            // Get database version
            var tllProcessor = new TllProcessor();
            // The version is read once from the source file system and stamped on every
            // CompareData this call returns; Update later sends it with each change.
            int databaseVersion = tllProcessor.Read(sourceVirtualFileSystem, "Ixsarix.tll");
            Console.Clear();

            // Cross-joins definition types with marshal-map DTO types and keeps each definition
            // type that some DTO type equals or derives from, as long as it is not a DTO itself; a
            // definition type matched by several maps appears once per match.
            var instancesList = _ixsarixDefinitionInstances.Select(x => x.GetType()).SelectMany(def => _marshalMapInstances.Select(x => x.DataObjectType), (def, marshalMap) => new { def,marshalMap }).Where(e => e.def.IsAssignableFrom(e.marshalMap) && !typeof(IDynamicUpdaterDto).IsAssignableFrom(e.def)).Select(e => e.def).ToList();
            // Same join, but keeps the definition types that are themselves IDynamicUpdaterDto;
            // these are the DTO types looked up for each candidate below.
            var instancesSwgList = _ixsarixDefinitionInstances.Select(x => x.GetType()).SelectMany(def => _marshalMapInstances.Select(x => x.DataObjectType), (def, marshalMap) => new { def,marshalMap }).Where(e => e.def.IsAssignableFrom(e.marshalMap) && typeof(IDynamicUpdaterDto).IsAssignableFrom(e.def)).Select(e => e.def).ToList();

            var definitionService = new DefinitionService();

            Console.Clear();

            var result = new HashSet<CompareData>();

            foreach (var candidate in instancesList)
            {
                Console.ForegroundColor = ConsoleColor.DarkGray;

                Console.WriteLine();
                Console.WriteLine();
                Console.WriteLine($"Processing: {candidate}");

                var map = definitionService.GetMapByDtoType(candidate);

                Console.WriteLine($"Map: {map}");
                var definition = definitionService.GetDefinitionDatabaseByMap(map);

                // Picks the first DTO type assignable to the current definition type; it becomes
                // the record's MarshallDtoType, which Update instantiates and groups by.
                var marshallDtoCandidate = instancesSwgList.FirstOrDefault(x => candidate.IsAssignableFrom(x));
                Console.WriteLine($"DefinitionDatabase: {definition}");

                // Only active entries are compared, so an entry inactive on one side counts as
                // missing there; repeated identifiers keep their first entry.
                var sourceData = ConvertToDictionary(definition.GetAsBase(sourceVirtualFileSystem).Where(x => x.IsActive).ToList());
                var targetData = ConvertToDictionary(definition.GetAsBase(targetVirtualFileSystem).Where(x => x.IsActive).ToList());

                Console.ForegroundColor = ConsoleColor.Cyan;
                Console.WriteLine($"Source entries: {sourceData.Count} Target entries: {targetData.Count}");
                Console.ForegroundColor = ConsoleColor.Yellow;

                // Source entries drive the loop: identifiers found only in the target are never
                // reported, and identifiers found only in the source are logged and skipped.
                foreach (var item in sourceData.Values)
                {
                    if (!targetData.ContainsKey(item.Identifier))
                    { // One item was deleted from the target vfs -> can't update this!
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine($"Not existent in target vfs - ID: {item.Identifier} - {item}");
                        continue;
                    }

                    var targetItem = targetData[item.Identifier];

                    // A record is produced only for differing pairs and holds the target item,
                    // which Update later copies into the DTO it sends.
                    if (!IsEqual(item, targetItem))
                    {
                        result.Add(new CompareData
                        {
                            MarshallDtoType = marshallDtoCandidate,
                            SourceDefinitionDto = item,
                            TargetDefinitionDto = targetItem,
                            Version = databaseVersion,
                        });
                    }
                }

                Console.ResetColor();
            }

            return result;
        }

        /// <summary>
        /// Keys entries by Identifier in list order; when an identifier repeats, the first entry
        /// wins and later ones are only logged. Example: identifiers 5, 7, 5 give two keys, keeping
        /// the first 5.
        /// </summary>
        private Dictionary<int, IIxsarixDefinition> ConvertToDictionary(IList<IxsarixDefinitionBase> input)
        {
            var output = new Dictionary<int, IIxsarixDefinition>();

            for (int i = 0; i < input.Count; i++)
            {
                var item = input[i];
                if (!output.ContainsKey(item.Identifier))
                {
                    output.Add(item.Identifier, item);
                }
                else
                {
                    Console.WriteLine($"ID: {item.Identifier} is duplicated! - {item}");
                }
            }

            return output;
        }

        /// <summary>
        /// Reads every public property of obj1's runtime type from both objects, so obj2 must be of
        /// that type or derive from it. Values are compared by ToString, so a property whose type
        /// keeps the default ToString compares only by type name. Returns false at the first
        /// difference, and only mismatches where both values are non-null are logged.
        /// </summary>
        private bool IsEqual(IIxsarixDefinition obj1, IIxsarixDefinition obj2)
        {
            foreach (PropertyInfo pi1 in obj1.GetType().GetProperties())
            {
                var pValue1 = pi1.GetValue(obj1, null);

                var pValue2 = pi1.GetValue(obj2, null);

                if(pValue2 == null && pValue1 != null)
                {
                    return false;
                }

                if (pValue2 != null && pValue1 == null)
                {
                    return false;
                }

                if (pValue2 != null && pValue1 != null && pValue1.ToString() != pValue2.ToString())
                {
                    Console.WriteLine($"ID: {obj1.Identifier} Property {pi1.Name} was '{pValue1}' in SOURCE but '{pValue2}' in TARGET");
                    return false;
                }
            }

            return true;
        }

        public void Update(string userName, string password, IPAddress endpoint, HashSet<CompareData> updateSet, int port = 12000)
        {
            // Nothing to send, so it returns before any connection is opened.
            if (updateSet == null || !updateSet.Any())
            {
                return;
            }

            // All records from one Compare call share one version, so the first record's version
            // stands for the whole set.
            var version = updateSet.FirstOrDefault().Version;

            using (var updater = new DynamicUpdater(userName, password, version))
            {
                // Handlers are attached before Connect so the connection, version and login events
                // are printed as they arrive.
                updater.HasConnected += DynamicUpdater_HasConnected;
                updater.LatestVersionReceived += DynamicUpdater_LatestVersionReceived;
                updater.LoginResponseReceived += DynamicUpdater_LoginResponseReceived;
                updater.Connect(endpoint, port);

                // Both waits share one 30-second deadline, polling every 10 ms: first for login,
                // then for readiness. Reaching the deadline in either wait throws below.
                var wait = DateTime.Now.AddSeconds(30);
                while (!updater.IsLoggedIn && DateTime.Now < wait) Thread.Sleep(10);
                while (!updater.IsReadyToUse && DateTime.Now < wait) Thread.Sleep(10);

                if (DateTime.Now >= wait) throw new TimeoutException("The API didn't respond in the right time.");

                // One batch per DTO type, so each group resolves its marshal map and generic
                // SendChanges method once.
                var groupList = updateSet.GroupBy(x => x.MarshallDtoType);
                var dtoList = new List<IDynamicUpdaterDto>();

                foreach (var group in groupList)
                {
                    Thread.Sleep(100);
                    dtoList.Clear();
                    foreach (var item in group)
                    {
                        Console.WriteLine($"Processing '{item.TargetDefinitionDto}...");
                        // Each target record's properties are copied onto a new instance of its
                        // DTO type, which needs a public parameterless constructor for
                        // Activator.CreateInstance.
                        var dto = Activator.CreateInstance(item.MarshallDtoType) as IDynamicUpdaterDto;
                        item.TargetDefinitionDto.CopyPropertiesTo(dto);
                        dtoList.Add(dto);
                    }

                    // Send changes
                    Console.WriteLine("Updating...");

                    // The map whose DataObjectType equals the group's DTO type supplies the first
                    // generic argument of SendChanges; the DTO type is the second.
                    var marshalMap = _marshalMapInstances.FirstOrDefault(x => x.DataObjectType == group.Key);
                    var genericSendChangesMethod = updater.GetType().GetMethod("SendChanges").MakeGenericMethod(marshalMap.GetType(), marshalMap.DataObjectType);
                    // The list is built through reflection as a List of the DTO type, because that
                    // type is known only at runtime and must match the generic SendChanges.
                    var sendList = Activator.CreateInstance(typeof(List<>).MakeGenericType(marshalMap.DataObjectType)) as IList;

                    // Each DTO is sent alone in the reused one-element list, 75 ms apart, with the
                    // same version on every call. A 1 s pause follows each group.
                    foreach (var dto in dtoList)
                    {
                        Thread.Sleep(75);
                        sendList.Clear();
                        sendList.Add(dto);

                        genericSendChangesMethod.Invoke(updater, new object[] { sendList, version });
                    }

                    Thread.Sleep(1000);
                }
            }
        }

        private void DynamicUpdater_LoginResponseReceived(object sender, DynamicUpdaterHasLoginResponseReceived e)
        {
            Console.WriteLine("SERVER ACCESS: " + e.AccessLevelInformation + " - Authorized: " + e.IsLoggedIn);
        }

        private void DynamicUpdater_LatestVersionReceived(object sender, DynamicUpdaterHasVersionReceived e)
        {
            Console.WriteLine("SERVER VERSION: " + e.Version);
        }

        private void DynamicUpdater_HasConnected(object sender, DynamicUpdaterHasConnectedEventArgs e)
        {
            Console.WriteLine("Connected");
        }
    }

    /// <summary>
    /// One changed record from Compare: the source and target definitions sharing an identifier,
    /// the DTO type used to send it, and the source database version.
    /// </summary>
    public class CompareData
    {
        public Type MarshallDtoType { get; set; }
        public IIxsarixDefinition SourceDefinitionDto { get; set; }
        public IIxsarixDefinition TargetDefinitionDto { get; set; }

        public int Version { get; set; }
    }
}

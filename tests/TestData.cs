/*
 * Holds the sample data folder next to the test binaries and registers it once in the container as
 * the virtual file system. Registration happens in the static initialiser, so any test that reads
 * FileSystem sets it up. The class also makes private temporary copies of the folder for tests
 * that write, and packs skill lists into the byte blobs that characters read. Parallel runs are
 * switched off because the container registration and the definition data are shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixsarix.Pegasus.Game.GamePlay.Simulation;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using uneX.Hurricane;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixsarix.Pegasus.Game.Tests
{
    /// <summary>
    /// The sample data of example/data, registered once in the container as the program's file system.
    /// </summary>
    public static class TestData
    {
        public static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        /// <summary>
        /// Initialised by calling Register, so the container is filled as soon as this class is
        /// first used.
        /// </summary>
        public static readonly IVirtualFileSystem FileSystem = Register();

        private static IVirtualFileSystem Register()
        {
            var fileSystem = new FolderVirtualFileSystem(Folder);
            IoC.Register<IVirtualFileSystem>(fileSystem);
            return fileSystem;
        }

        /// <summary>
        /// The GUID in "N" format is 32 hex digits, which gives each call its own folder name.
        /// </summary>
        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "pegasus-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Tests that persist write into this copy, and the shared sample folder stays unchanged.
        /// </summary>
        public static FolderVirtualFileSystem Copy()
        {
            var folder = NewFolder();
            foreach (var file in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
            {
                // Cutting off the root length plus one separator leaves the path relative to the
                // root, which is then placed under the new folder.
                var target = Path.Combine(folder, file.Substring(Folder.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return new FolderVirtualFileSystem(folder);
        }

        /// <summary>
        /// A character blob: main-skill count and (index, level) pairs, then the same for sub skills.
        /// </summary>
        public static byte[] Blob(int[][] skills, int[][] subSkills)
        {
            // For example, Blob({{2, 30}}, None) gives the ints 1, 2, 30, 0, which become 16 bytes
            // in BitConverter's machine byte order.
            var values = new List<int> { skills.Length };
            values.AddRange(skills.SelectMany(x => x));
            values.Add(subSkills.Length);
            values.AddRange(subSkills.SelectMany(x => x));
            return values.SelectMany(BitConverter.GetBytes).ToArray();
        }

        public static CharacterSkillBlobInformationProvider Skills(int[][] skills, int[][] subSkills)
        {
            return new CharacterSkillBlobInformationProvider(Blob(skills, subSkills));
        }
    }
}

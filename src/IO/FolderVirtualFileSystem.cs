/*
 * Maps relative paths to files under a root folder that is fixed at construction, reading and
 * writing them through the File class.
 */
using System.IO;

namespace Ixsarix.Pegasus.IO.VirtualFileSystem
{
    /// <summary>
    /// A file system over a folder on disk.
    /// </summary>
    public class FolderVirtualFileSystem : IVirtualFileSystem
    {
        private readonly string _rootFolder;

        public FolderVirtualFileSystem(string rootFolder)
        {
            // Made absolute once, so a relative root is resolved against the working directory at
            // construction time.
            _rootFolder = Path.GetFullPath(rootFolder);
        }

        public bool Exists(string path)
        {
            return File.Exists(GetFullPath(path));
        }

        public Stream OpenRead(string path)
        {
            return File.OpenRead(GetFullPath(path));
        }

        public void Write(string path, byte[] data)
        {
            var fullPath = GetFullPath(path);
            // Missing parent folders are created first, so writing into a new output folder works;
            // WriteAllBytes replaces any existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.WriteAllBytes(fullPath, data);
        }

        private string GetFullPath(string path)
        {
            return Path.Combine(_rootFolder, path);
        }
    }
}

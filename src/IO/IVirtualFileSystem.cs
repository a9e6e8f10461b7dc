using System.IO;

namespace Ixsarix.Pegasus.IO.VirtualFileSystem
{
    /// <summary>
    /// Files by path relative to the file system's root.
    /// </summary>
    public interface IVirtualFileSystem
    {
        bool Exists(string path);
        Stream OpenRead(string path);
        void Write(string path, byte[] data);
    }
}

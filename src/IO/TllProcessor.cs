using System.Globalization;
using System.IO;
using Ixsarix.Pegasus.IO.VirtualFileSystem;

namespace Ixsarix.Pegasus.IO.ProtectionSystem
{
    public class TllProcessor
    {
        /// <summary>
        /// The database version: the file's text read as an integer.
        /// </summary>
        public int Read(IVirtualFileSystem virtualFileSystem, string fileName)
        {
            using (var reader = new StreamReader(virtualFileSystem.OpenRead(fileName)))
            {
                return int.Parse(reader.ReadToEnd().Trim(), CultureInfo.InvariantCulture);
            }
        }
    }
}

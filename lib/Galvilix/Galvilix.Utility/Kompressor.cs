using System.IO;
using System.IO.Compression;

namespace Galvilix.Utility
{
    public static class Kompressor
    {
        /// <summary>
        /// Writes a gzip copy of the file beside it ("&lt;path&gt;.gz") and gives its path; the
        /// original is left in place.
        /// </summary>
        public static string CompressFile(string path)
        {
            string target = path + ".gz";
            using (FileStream source = File.OpenRead(path))
            using (FileStream output = File.Create(target))
            using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
            {
                source.CopyTo(zip);
            }
            return target;
        }
    }
}

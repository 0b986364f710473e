using DataModel.Data.DataFiles.Variables;
using System.Windows;
using DataModel;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace DataModel.Data
{
    /// <summary>
    /// Class that handles GZip compression and decompression.
    /// </summary>
    public static class Compressor
    {
        /// <summary>
        /// Compresses the given byte array.
        /// </summary>
        /// <param name="Data">Data to compress</param>
        /// <returns>Compressed data.</returns>
        public static byte[] Compress(byte[] Data)
        {
            using (var ms = new MemoryStream())
            {
                // leaveOpen is true, so the memory stream stays usable after the GZip stream is
                // closed; closing it is what writes the GZip footer.
                using (var gs = new GZipStream(ms, CompressionMode.Compress, true))
                {
                    gs.Write(Data, 0, Data.Length);
                }
                // The array is read only after the GZip stream is disposed, because before that
                // the output is incomplete.
                return ms.ToArray();
            }
        }


        /// <summary>
        /// Decompresses the data.
        /// </summary>
        /// <param name="Data">Data to decompress.</param>
        /// <returns>Decompressed data.</returns>
        public static byte[] Decompress(byte[] Data)
        {
            // The GZip stream owns the memory stream and closes it when it is disposed.
            using (var gs = new GZipStream(new MemoryStream(Data), CompressionMode.Decompress, false))
            {
                byte[] buffer = new byte[4096];
                using (var ms = new MemoryStream())
                {
                    int cnt = 0;
                    do
                    {
                        // The loop reads in 4 KB chunks until a read returns 0, because a single
                        // read may return fewer bytes than remain.
                        cnt = gs.Read(buffer, 0, 4096);
                        if (cnt > 0)
                        {
                            ms.Write(buffer, 0, cnt);
                        }
                    } while (cnt > 0);

                    return ms.ToArray();
                }
            }
        }
    }
}

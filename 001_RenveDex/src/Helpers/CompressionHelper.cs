/*
 * Applies GZip compression to a file on disk and to byte arrays. CompressToFile streams a file
 * into a sibling with a .gz suffix and overwrites any existing one. Compress and Decompress work
 * wholly in memory and reverse each other.
 */
namespace RenveDex.Helpers
{
    using System;
    using System.IO;
    using System.IO.Compression;

    internal class CompressionHelper
    {
        public static void CompressToFile(FileInfo fi)
        {
            using (FileStream originalFileStream = fi.OpenRead())
            {
                    using (var compressedFileStream = File.Create(fi.FullName + ".gz"))
                    {
                        using (var compressionStream = new GZipStream(compressedFileStream, CompressionMode.Compress))
                        {
                            originalFileStream.CopyTo(compressionStream);
                        }
                    }
            }
        }

        public static byte[] Compress(byte[] data)
        {
            using (var compressedStream = new MemoryStream())
            using (var zipStream = new GZipStream(compressedStream, CompressionMode.Compress))
            {
                zipStream.Write(data, 0, data.Length);
                // Closing the GZip stream before ToArray flushes its last block and footer into
                // the memory stream. ToArray still works after the MemoryStream is closed.
                zipStream.Close();
                return compressedStream.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            byte[] result;
            using (var compressedStream = new MemoryStream())
            {
                compressedStream.Write(data, 0, data.Length);
                // Rewinding lets the decompressor read the copied data from the start.
                compressedStream.Position = 0;
                using (var resultStream = new MemoryStream())
                {
                    using (var zipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
                    {
                        zipStream.CopyTo(resultStream);
                        // Rewinding and reading back yields an array exactly as long as the
                        // decompressed data.
                        result = new byte[resultStream.Length];
                        resultStream.Position = 0;
                        resultStream.Read(result, 0, result.Length);
                    }
                }
            }

            return result;
        }
    }
}

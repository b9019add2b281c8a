/*
 * Compresses a byte array into gzip form at a chosen level, and expands gzip data back into a byte
 * array, using MemoryStream buffers in both directions.
 */
using System.IO;
using System.IO.Compression;

namespace RoboCritters.OtherClasses {
	class GzipHelper {
        public static byte[] Compress(byte[] raw, CompressionLevel compressLev) {
            using (MemoryStream memory = new MemoryStream()) {
                // The leaveOpen argument keeps memory usable after gzip is disposed. Disposing
                // gzip writes the final compressed block, so ToArray has to run after the inner
                // using ends.
                using (GZipStream gzip = new GZipStream(memory, compressLev, true)) {
                    gzip.Write(raw, 0, raw.Length);
                }
                return memory.ToArray();
            }
        }

        public static byte[] Decompress(byte[] gzip) {
            using (GZipStream stream = new GZipStream(new MemoryStream(gzip), CompressionMode.Decompress)) {
                byte[] buffer = new byte[4096];
                using (MemoryStream memory = new MemoryStream()) {
                    int count = 0;
                    // Reads 4096-byte chunks until Read returns 0, so output of any length is
                    // gathered in memory.
                    do {
                        count = stream.Read(buffer, 0, 4096);
                        if (count > 0) {
                            memory.Write(buffer, 0, count);
                        }
                    }
                    while (count > 0);
                    return memory.ToArray();
                }
            }
        }
    }
}

using System;
using System.IO;
using TorteDex;

namespace CommLibrary
{
    /// <summary>
    /// Reads firmware and picture files, which are sent in 1024-byte segments.
    /// </summary>
    public class IOBinaryOperation
    {
        public static long fileLength(string path)
        {
            return new FileInfo(path).Length;
        }

        /// <summary>
        /// Whole segments, rounded up: 1024 bytes give 1 segment and 1025 give 2.
        /// </summary>
        public static int calcDataSegments_fromFileLen(int len)
        {
            return (len + LConst.Firmware_Max_len - 1) / LConst.Firmware_Max_len;
        }

        /// <summary>
        /// The first len bytes of the file.
        /// </summary>
        public static byte[] readBinaryFile(string path, int len)
        {
            byte[] data = File.ReadAllBytes(path);
            Array.Resize(ref data, len);
            return data;
        }
    }
}

using System;
using System.IO;

namespace CommLibrary
{
    /// <summary>
    /// Reads firmware and picture files, which are sent in 1024-byte segments.
    /// </summary>
    public class IOBinaryOperation
    {
        public const int SegmentLength = 1024;

        public static long fileLength(string path)
        {
            return new FileInfo(path).Length;
        }

        /// <summary>
        /// Whole segments, rounded up: 1024 bytes give 1 segment and 1025 give 2.
        /// </summary>
        public static int calcDataSegments_fromFileLen(int len)
        {
            return (len + SegmentLength - 1) / SegmentLength;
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

using System;

namespace TorteDex
{
    public class IPProces
    {
        /// <summary>
        /// Writes the title and the bytes in hex to the debug output.
        /// </summary>
        public static void printAryByte(string title, byte[] bytes)
        {
            System.Diagnostics.Debug.WriteLine(title + BitConverter.ToString(bytes));
        }
    }
}

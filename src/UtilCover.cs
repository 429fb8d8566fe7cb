/*
 * Turns fixed-length byte fields into printable text for display. Each byte outside a small ASCII
 * whitelist is replaced with a space before the bytes are decoded with the system default
 * encoding.
 */
using System;
using System.Text;

namespace TorteDex
{
    class UtilCover
    {
        public const byte SPACE = 0x20;
        public static Boolean isASCII(byte b)
        {
            Boolean bRet = false;
            // Accepts only digits, upper- and lower-case letters, '.', space and '_'. Every other
            // byte, zero included, is rejected.
            if ((b >= 0x30 && b <= 0x39) ||
                (b >= 0x41 && b <= 0x5A) ||
                 (b >= 0x61 && b <= 0x7A) ||
                 b == 0x2e ||
                 b == 0x20 ||
                 b == 0x5f)
            {
                bRet = true;
            }
            return bRet;
        }

        public static String bytesToString(byte[] ktmp, int len)
        {
            // Copies at most len bytes, and a shorter array is taken whole: len 16 on a 10-byte
            // array yields 10 characters.
            int safe = ktmp.Length >= len ? len : ktmp.Length;
            byte[] bnd = new byte[safe];
            Array.Clear(bnd, 0, safe);
            Array.Copy(ktmp, bnd,safe);

            for (int i = 0; i < bnd.Length; i++)
            {
                if (!isASCII(bnd[i]))
                    bnd[i] = SPACE;
            }

            return System.Text.Encoding.Default.GetString(bnd);
        }

    }
}

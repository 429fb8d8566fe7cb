using System;
using System.Text;

namespace TorteDex
{
    public static class Byte_Str_Change
    {
        /// <summary>
        /// Decodes at most MAX_Len bytes as GB2312 and turns every zero byte into a space. For
        /// example, 41 42 00 00 gives "AB" followed by two spaces.
        /// </summary>
        public static string BytesToString(byte[] STR_Byte, int MAX_Len)
        {

            var Len = STR_Byte.Length >= MAX_Len ? MAX_Len : STR_Byte.Length;
            byte[] Str_Byte = new byte[Len];
            Array.Clear(Str_Byte, 0, Len);
            Array.Copy(STR_Byte, Str_Byte, Len);
            for (int i = 0; i < Str_Byte.Length; i++)
            {
                if (Str_Byte[i] == 0)
                    Str_Byte[i] = 0x20;
            }
            return Encoding.GetEncoding("gb2312").GetString(Str_Byte);             //解决中文产生[?]
        }

        /// <summary>
        /// Encodes into Len bytes padded with zeros, and trailing spaces also become zeros. For
        /// example, "AB " with Len 4 gives 41 42 00 00. Null or empty text gives Len zero bytes.
        /// </summary>
        public static byte[] StringToBytes(string STR, int Len)
        {
            byte[] Str_Byte = new byte[Len];
            var Str = STR;
            if (string.IsNullOrEmpty(STR))
                return new byte[Len];
            // The cut counts characters, not bytes. Text whose encoding is still longer than Len,
            // as two-byte characters can make it, keeps only its first Len bytes.
            if (STR.Length > Len)
            {
                Str = STR.Substring(0, Len);
            }
            byte[] Encoded = Encoding.GetEncoding("gb2312").GetBytes(Str);
            Array.Copy(Encoded, 0, Str_Byte, 0, Math.Min(Encoded.Length, Len));
            for (int i = Len - 1; i > -1; i--)
            {
                if (Str_Byte[i] == 0x20 || Str_Byte[i] == 0x00)
                {
                    Str_Byte[i] = 0x00;
                }
                else
                    break;
            }
            return Str_Byte;
        }

        /// <summary>
        /// True only for 0–9, A–Z, a–z, dot, space and underscore.
        /// </summary>
        public static bool Is_ASCII(byte b)
        {
            bool Result = false;
            if (b < 0x30 || b > 0x39)      //判断是否 =数字000-9 0 1 2 3 4 5 6 7 8 9  48 49 50 51 52 53  54 55 56 57
                if (b < 0x41 || b > 0x5A)    //  判断是否=大写字母 A  B  C  D  E  F  G  H  I  J   K 65 66 67 68 69 70 71 72 73  74  75   K  L 76  M 77 N 78 O 79 P 80 Q 81 R 82 S 83 T 84 U 85 V 86 W 87 X 88   Y 89  Z 90
                    if (b < 0x61 || b > 0x7A)    //  判断是否=小写字母 a 97    b 98  c 99 d 100 e 101    f 102    g 103  h 104   i 105  j 106 k 107 l 108 m 109 n 110  o 111 p 112 q 113 r 114 s 115 t 116 u 117 v 118 w 119 x 120 y 121 z 122
                        switch (b)  //  剔除特殊符号 => . 46  Space   32  _  95
                        {
                            case 0x2E:
                            case 0x20:
                            case 0x5F:
                                break;
                            default:
                                return Result;
                        }
            Result = true;
            return Result;
        }

    }
}

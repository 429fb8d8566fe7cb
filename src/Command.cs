/*
 * Builds one frame of exactly the length it is made with. Bytes 0-2 are the header 01 20 03, 3-4
 * the whole length, 5-6 APP_ID, 7-8 Device_ID and 9-10 the command, all big-endian; the payload
 * starts at byte 11. The five-byte tail is an XOR byte that makes the whole frame XOR to zero,
 * Device_ID, the single (0xAA) or multi (0x55) mark and '@', as CMDSender.GetCutData ends its
 * frames. Payload bytes that do not fit before the tail are left out.
 * Firmware frames carry 1024 data bytes: a 1041-byte frame has one byte before them (the segment
 * index in the forms that carry it, else 0) and a 1042-byte RPM700 frame has the segment index
 * in two bytes.
 */
using System;

namespace TorteDex
{
    public class Command
    {
        /// <summary>
        /// 0xFFFF targets every device, as the scan does.
        /// </summary>
        public int APP_ID = 0xFFFF;
        public int Device_ID = 0xFFFF;

        private readonly int len;
        private readonly int cmd;

        public Command(int len, int cmd)
        {
            this.len = len;
            this.cmd = cmd;
        }

        public byte[] getPackage_withoutDataArray_Scan()
        {
            return getPackage(new byte[0], LConst.UTRAL_SingleCommand);
        }

        public byte[] getPackage_withoutDataArray_gotoreset()
        {
            return getPackage(new byte[0], LConst.UTRAL_SingleCommand);
        }

        public byte[] getPackage_withDataArray(byte[] data, bool isMulti)
        {
            return getPackage(data, isMulti ? LConst.UTRAL_MultiCommand : LConst.UTRAL_SingleCommand);
        }

        public byte[] getPackage_withDataArray_HeaderMCU(byte[] data)
        {
            return getPackage(withHead(data, 0), LConst.UTRAL_MultiCommand);
        }

        public byte[] getPackage_withDataArray_HeaderMCU_WithIndex(byte[] data, int segment)
        {
            return getPackage(withHead(data, (byte)segment), LConst.UTRAL_MultiCommand);
        }

        public byte[] getPackage_withDataArrayRPM700_HeaderMCU(byte[] data, int segment)
        {
            return getPackage(withHead(data, (byte)(segment / 256), (byte)(segment % 256)), LConst.UTRAL_MultiCommand);
        }

        public byte[] getPackage_withDataArray_Header_DSP(CMDSender.CutInfo cutInfo, byte[] data)
        {
            return getPackage(withHead(data, (byte)cutInfo.pk1024_index), LConst.UTRAL_MultiCommand);
        }

        private static byte[] withHead(byte[] data, params byte[] head)
        {
            byte[] payload = new byte[head.Length + data.Length];
            head.CopyTo(payload, 0);
            data.CopyTo(payload, head.Length);
            return payload;
        }

        private byte[] getPackage(byte[] payload, int mark)
        {
            byte[] bPK = new byte[len];
            bPK[0] = LConst.UTRAL_H0;
            bPK[1] = LConst.UTRAL_H1;
            bPK[2] = LConst.UTRAL_H2;
            bPK[3] = (byte)(len / 256);
            bPK[4] = (byte)(len % 256);
            bPK[5] = (byte)(APP_ID / 256);
            bPK[6] = (byte)(APP_ID % 256);
            bPK[7] = (byte)(Device_ID / 256);
            bPK[8] = (byte)(Device_ID % 256);
            bPK[9] = (byte)(cmd / 256);
            bPK[10] = (byte)(cmd % 256);
            Array.Copy(payload, 0, bPK, 11, Math.Min(payload.Length, len - 16));
            bPK[len - 4] = (byte)(Device_ID / 256);
            bPK[len - 3] = (byte)(Device_ID % 256);
            bPK[len - 2] = (byte)mark;
            bPK[len - 1] = LConst.UTRAL_End;
            byte checkCode = 0;
            foreach (byte b in bPK)
                checkCode ^= b;
            bPK[len - 5] = checkCode;
            return bPK;
        }
    }
}

/*
 * Builds the command packets that discover devices and drive firmware and picture updates, and
 * sends them to a chosen device. Short commands are assembled by Command from a packet length and
 * a command code, with the target's AppID and DeviceID copied from a DeviceInfo. Most send helpers
 * then route the packet over UDP or TCP according to MainWindow.Current_Dev.Connect_Model.
 * GetCutData and GetCutData_DSP instead lay out fixed 500-byte data frames by hand from a CutInfo,
 * ending in an XOR checksum.
 */
using Multiple_NIC_Lib;
using System;

namespace TorteDex
{
    public class CMDSender
    {
        public static int Current_Update_Type = 0;

        

        /// <summary>
        /// Returns a fixed 12-byte packet. A new array is created on each call, so a caller may
        /// modify it.
        /// </summary>
        public static byte[] Scan_IP()
        {
            byte[] bPK = new byte[12] { 0x01, 0x02, 0x00, 0x0C, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01, 0xff, 0xff };
            return bPK;
        }

        /// <summary>
        /// Builds the 18-byte scan request and sends it on the given client. With a null client
        /// nothing is sent.
        /// </summary>
        public static void sendCMD_scanDevicesID(NetUdpClient client)
        {
            int len = 18;
            Command scb = new Command(len, LConst.F_ScanDeviceID);
            byte[] bPK = scb.getPackage_withoutDataArray_Scan();
            IPProces.printAryByte("Send Scan Devices cmd byte: ", bPK);
            if(client != null)
               client.sendByte(bPK);
        }

        /// <summary>
        /// Builds the same packet as sendCMD_scanDevicesID but returns it to the caller instead of
        /// sending it.
        /// </summary>
        public static byte[] CMD_scanDevicesID()
        {
            int len = 18;
            Command scb = new Command(len, LConst.F_ScanDeviceID);
            byte[] bPK = scb.getPackage_withoutDataArray_Scan();
            return bPK;
        }

       

        public static void sendCMD_MCU_GotoReset(NetUdpClient client, DeviceInfo info)
        {
            int len = 20;
            Command cmd = new Command(len, LConst.CMD_MCU_EnterReset);
            cmd.APP_ID = info.AppID;
            cmd.Device_ID = info.DeviceID;
            byte[] bPK = cmd.getPackage_withoutDataArray_gotoreset();
            IPProces.printAryByte("command cmd _Go to Reset byte:-- ", bPK);
            // Connect_Model 0 sends on the UDP client, and the send is skipped when that client is
            // null. Any other value sends through the shared TCP client and ignores client.
            if (MainWindow.Current_Dev.Connect_Model == 0)
            {
                if (client != null)
                    client.sendByte(bPK);
            }
            else
            {
                TCP_Comm_Client.TCPCC.Send(bPK);
            }
        }

      
        /// <summary>
        /// Announces a picture transfer with LConst.CMD_RPM700_PIC_EnterReset. It always sends on
        /// the UDP client, whatever Connect_Model holds.
        /// </summary>
        public static void sendCMD_RPM700_PIC_EnterReady(NetUdpClient client, DeviceInfo info,int totalSegmentData)
        {
            int len = 19;
            Command cmd = new Command(len, LConst.CMD_RPM700_PIC_EnterReset);
            cmd.APP_ID = info.AppID;
            cmd.Device_ID = info.DeviceID;
            byte[] dt = new byte[4];
            // The segment count is split in decimal, not binary: 1234 segments give dt[0] = 12 and
            // dt[1] = 34. dt[0] fits in a byte only for counts below 25600.
            dt[0] = (byte)(totalSegmentData / 100);
            dt[1] = (byte)(totalSegmentData % 100);
            // The picture number is 1-based and comes from the shared XData selection, so
            // PicSelindex must be set before this call.
            dt[2] = (byte)(XData.gi.PicSelindex+1);
            dt[3] = 0x01;
            byte[] bPK = cmd.getPackage_withDataArray(dt, false);
            IPProces.printAryByte("command cmd MCU Enter Ready byte:-- ", bPK);
            client.sendByte(bPK);
        }

        public static void sendCMD_MCU_EnterReady(NetUdpClient client, DeviceInfo info, int totalSegmentData)
        {
            int len = 19;
            Command cmd = new Command(len, LConst.CMD_MCU_READY_PROGRAM);
            cmd.APP_ID = info.AppID;
            cmd.Device_ID = info.DeviceID;
            byte[] dt = new byte[4];
            // Uses the same decimal split as the picture command: 257 segments send 2 and 57.
            dt[0] = (byte)(totalSegmentData / 100);
            dt[1] = (byte)(totalSegmentData % 100);
            dt[2] = 0x01;
            dt[3] = 0x01;
            byte[] bPK = cmd.getPackage_withDataArray(dt,false);
            IPProces.printAryByte("command cmd MCU Enter Ready byte:-- ", bPK);
            if (MainWindow.Current_Dev.Connect_Model == 0)
            {
                if (client != null)
                    client.sendByte(bPK);
            }
            else
            {
                TCP_Comm_Client.TCPCC.Send(bPK);
            }
        }

        /// <summary>
        /// Inputs for one 500-byte data frame. Every numeric field is written as a big-endian
        /// 16-bit value except PackageCount and PartIndex, which take one byte each.
        /// </summary>
        public struct CutInfo
        {
            public int pk1024_index;
            public byte[] Data;
            public NetUdpClient _Cilent;
            public DeviceInfo _DeviceProvision;
            public int TotalLength;
            public int curValidPackageLength;
            public int PackageCount;
            public int PartIndex;
            public int CMD;
        }

        /// <summary>
        /// Frame layout: bytes 0–2 and 498–499 are fixed markers, 3–4 the frame length, 5–6 AppID,
        /// 7–8 the local ID constants, 9–10 CMD, 11–12 TotalLength, 13–14 curValidPackageLength, 15
        /// PackageCount, 16 PartIndex and 17–18 pk1024_index. Bytes 19–20 hold the last two octets of the device IP,
        /// data starts at 25, 495 is the checksum and 496–497 hold DeviceID. Bytes 21–24 stay zero.
        /// </summary>
        public static byte[] GetCutData(CutInfo cutInfo)
        {
            byte[] input = new byte[LConst.Max_UDPK];

            input[0] = LConst.UTRAL_H0;
            input[1] = LConst.UTRAL_H1;
            input[2] = LConst.UTRAL_H2;
            input[3] = LConst.Max_UDPK / 256;

            input[4] = LConst.Max_UDPK % 256;

            // Each 16-bit field holds 0 to 65535. AppID 300 becomes 0x01, 0x2C, and a larger value
            // loses its upper bits.
            input[5] = (byte)(cutInfo._DeviceProvision.AppID / 256);
            input[6] = (byte)(cutInfo._DeviceProvision.AppID % 256);
            input[7] = LConst.UTRAL_LocalID_High;
            input[8] = LConst.UTRAL_LocalID_Low;
            input[9] = (byte)(cutInfo.CMD / 256);
            input[10] = (byte)(cutInfo.CMD % 256);

            input[11] = (byte)(cutInfo.TotalLength / 256);
            input[12] = (byte)(cutInfo.TotalLength % 256);
            input[13] = (byte)(cutInfo.curValidPackageLength / 256);
            input[14] = (byte)(cutInfo.curValidPackageLength % 256);

            input[15] =(byte)(cutInfo.PackageCount);
            input[16] = (byte)(cutInfo.PartIndex);
            input[17] = (byte)(cutInfo.pk1024_index / 256);
            input[18] = (byte)(cutInfo.pk1024_index % 256);
            // pIP must hold at least four bytes, as both DeviceInfo constructors provide.
            input[19] = cutInfo._DeviceProvision.pIP[2];
            input[20] = cutInfo._DeviceProvision.pIP[3];

            // Data must end before byte 495, so it can be at most 470 bytes, the value of
            // LConst.Max_UDPData. The trailer written below overwrites anything longer, and more
            // than 475 bytes makes Array.Copy throw.
            Array.Copy(cutInfo.Data, 0, input, 25, cutInfo.Data.Length);

            input[496] = (byte)(cutInfo._DeviceProvision.DeviceID / 256);
            input[497] = (byte)(cutInfo._DeviceProvision.DeviceID % 256);

            input[498] = LConst.UTRAL_MultiCommand;
            input[499] = LConst.UTRAL_End;
            // The checksum byte is zeroed before the XOR pass so that its previous value does not
            // enter the result.
            input[495] = 0;

            byte checkCode = 0;
            // Storing the XOR of all 500 bytes in byte 495 makes the whole frame XOR to zero. If
            // the other bytes XOR to 0x3A, byte 495 becomes 0x3A, and 0x3A ^ 0x3A = 0.
            for (int i = 0; i < LConst.Max_UDPK; i++)
            {
                checkCode ^= input[i];
            }
            
            input[495] = checkCode;

            return input;
        }

        /// <summary>
        /// Identical to GetCutData except for bytes 7–8, which carry the device's DeviceID instead
        /// of the local ID constants.
        /// </summary>
        public static byte[] GetCutData_DSP(CutInfo cutInfo)
        {
            byte[] input = new byte[LConst.Max_UDPK];

            input[0] = LConst.UTRAL_H0;
            input[1] = LConst.UTRAL_H1;
            input[2] = LConst.UTRAL_H2;
            input[3] = LConst.Max_UDPK / 256;

            input[4] = LConst.Max_UDPK % 256;

            input[5] = (byte)(cutInfo._DeviceProvision.AppID / 256);
            input[6] = (byte)(cutInfo._DeviceProvision.AppID % 256);
            input[7] = (byte)(cutInfo._DeviceProvision.DeviceID / 256);
            input[8] = (byte)(cutInfo._DeviceProvision.DeviceID % 256);
            input[9] = (byte)(cutInfo.CMD / 256);
            input[10] = (byte)(cutInfo.CMD % 256);

            input[11] = (byte)(cutInfo.TotalLength / 256);
            input[12] = (byte)(cutInfo.TotalLength % 256);
            input[13] = (byte)(cutInfo.curValidPackageLength / 256);
            input[14] = (byte)(cutInfo.curValidPackageLength % 256);

            input[15] = (byte)(cutInfo.PackageCount);
            input[16] = (byte)(cutInfo.PartIndex);
            input[17] = (byte)(cutInfo.pk1024_index / 256);
            input[18] = (byte)(cutInfo.pk1024_index % 256);
            input[19] = cutInfo._DeviceProvision.pIP[2];
            input[20] = cutInfo._DeviceProvision.pIP[3];

            Array.Copy(cutInfo.Data, 0, input, 25, cutInfo.Data.Length);

            input[496] = (byte)(cutInfo._DeviceProvision.DeviceID / 256);
            input[497] = (byte)(cutInfo._DeviceProvision.DeviceID % 256);

            input[498] = LConst.UTRAL_MultiCommand;
            input[499] = LConst.UTRAL_End;
            input[495] = 0;

            byte checkCode = 0;
            for (int i = 0; i < LConst.Max_UDPK; i++)
            {
                checkCode ^= input[i];
            }

            input[495] = checkCode;

            return input;
        }

        /// <summary>
        /// Has the same packet shape as sendCMD_MCU_EnterReady but uses the DSP ready code. Data
        /// bytes 2 and 3 are fixed at 1.
        /// </summary>
        public static void sendCMD_DSP_EnterReady(NetUdpClient client, DeviceInfo info,int totalSegmentData)
        {
            int len = 19;
            Command cmd = new Command(len, LConst.CMD_DSP_READY_PROGRAM);
            cmd.APP_ID = info.AppID;
            cmd.Device_ID = info.DeviceID;
            byte[] dt = new byte[4];
            dt[0] = (byte)(totalSegmentData / 100);
            dt[1] = (byte)(totalSegmentData % 100);          
            dt[2] = 0x01;
            dt[3] = 0x01;
            byte[] bPK = cmd.getPackage_withDataArray(dt, false);
            IPProces.printAryByte("command cmd DSP Enter Ready byte:-- ", bPK);
            if (MainWindow.Current_Dev.Connect_Model == 0)
            {
                if (client != null)
                    client.sendByte(bPK);
            }
            else
            {
                TCP_Comm_Client.TCPCC.Send(bPK);
            }
        }

      

        /// <summary>
        /// Requests the DSP code using the same 20-byte builder as the reset command, and routes it
        /// by Connect_Model in the same way.
        /// </summary>
        public static void sendCMD_Read_DSP(NetUdpClient client, DeviceInfo info)
        {
            int len = 20;
            Command cmd = new Command(len, LConst.CMD_Read_DSPCode);
            cmd.APP_ID = info.AppID;
            cmd.Device_ID = info.DeviceID;
            byte[] bPK = cmd.getPackage_withoutDataArray_gotoreset();
            IPProces.printAryByte("command cmd Read DSP byte:-- ", bPK);
            if (MainWindow.Current_Dev.Connect_Model == 0)
            {
                if (client != null)
                    client.sendByte(bPK);
            }
            else
            {
                TCP_Comm_Client.TCPCC.Send(bPK);
            }
        }
        
    }
}

/*
 * Describes one device: its application and device IDs, name bytes, IPv4 octets, firmware version
 * text, status, and whether it is reached over UDP or TCP. CMDSender reads AppID, DeviceID and
 * pIP[2] and pIP[3] from it when building packets, and treats any non-zero Connect_Model as TCP.
 */
using System;
using System.Xml.Serialization;

namespace TorteDex
{
    public class DeviceInfo
    {
        public int AppID { get; set; }
        public int DeviceID { get; set; }
        public string DeviceName { get; set; }

        public byte[] DeviceNameData { get; set; } = new byte[LConst.LEN_DeviceName];
        public string Device_IP = "";
        public byte[] pIP;
      
        public string iFirmwareVersion { get; set; }
        public int iFirmwareVersion_40_Local = 0;

        public string Devstatus { get; set; }

        public int Connect_Model = 0;//0-udp  1-tcp

        public bool iIsReady { get; set; }
        /////////////////////////////////


        public DeviceInfo() {          
            pIP = new byte[4];
            AppID = DeviceID = 0;
            iIsReady = true;
            Devstatus = getDevStatus();
            Array.Clear(pIP, 0, 0x04);
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one leaves iIsReady false and Devstatus null
        /// until getDevStatus runs.
        /// </summary>
        public DeviceInfo(int fappid , int fdevid) {           
            pIP = new byte[4];
            AppID = fappid;
            DeviceID = fdevid;
            Array.Clear(pIP, 0, 0x04);
        }

        public string getDeviceName() {
            // Bytes outside UtilCover's letter, digit and punctuation set appear as spaces.
            return UtilCover.bytesToString(DeviceNameData, LConst.LEN_DeviceName);
        }

        public void setVersion(String mcu, String dsp) {
            // Only AP_DRANOVEX_3606 devices show a DSP version. For every other device, dsp is ignored.
            if (AppID == AppIDList.AP_DRANOVEX_3606)
                iFirmwareVersion = "MCU:" + mcu + "   DSP:" + dsp;
            else
                iFirmwareVersion = "MCU:" + mcu;
        }

        public string getDevStatus(){
            if (iIsReady)
                Devstatus =  "Ready";
            else
                Devstatus = "Fault";
            return Devstatus;
        }

    }
}

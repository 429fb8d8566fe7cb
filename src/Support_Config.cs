/*
 * Central table of protocol constants, device application IDs, firmware file names and settings
 * key names, shared by the packet builders and loaders. AppIDList values identify device models.
 * getEX_MCU_FlagByAppID turns an AppIDList value into one of the firmware flags 0 to 14 defined
 * below. gPKCount, together with Max_UDPK and Max_UDPData, fixes how many data bytes one 500-byte
 * frame carries. FIRMWARE_Files and KEY_CODISM both have fifteen entries, the same as the number
 * of flags.
 */
namespace TorteDex
{
    public class LConst
    {
        /// <summary>
        /// These names are copied into FIRMWARE_Files when the class initialises. Assigning a new
        /// name to one of these fields at run time does not change that array.
        /// </summary>
        public static string DRANOVEX_MCU_Fimware_Name = "M 25 0 20190829";
        public static string DRANOVEX_DSP_Fimware_Name = "D 25 0 20190829";
        public static string RPM_MCU_Firmware_Name = "M 28 0 20190829";
        public static string RFM_MCU_Firmware_Name = "M 27 0 20190829";
        public static string DRANOVEX_EXMCU_Fimware_Name = "M 26 0 20190829";

        public static string DIO24_MCU_Fimware_Name = "DIO24_MCU";
        public static string DIO16_MCU_Fimware_Name = "DIO16_MCU";
        public static string AVS_DIO24_DSP_Name     = "DIO24_DSP";
        public static string AVS_DIO16_DSP_Name     = "DIO16_DSP";

        public static string AH_MCU_Fimware_Name = "M 2C 0 20190829";
        public static string DS08_MCU_Fimware_Name = "M 2E 0 20190829";
        public static string RVC_MCU_Fimware_Name = "M 29 0 20190829";
        public static string DS02_MCU_Fimware_Name = "M 30 0 20190829";
        public static string BGM_MCU_Fimware_Name = "M 2D 0 20190829";
        public static string AD40_MCU_Fimware_Name = "M 31 0 20190829";
        public static string PXE_MCU_Fimware_Name = "M 36 0 20190829";

        public static string RPM700_MCU_Fimware_Name = "M 38 0 20200910";

        /// <summary>
        /// One file name per picture index, opened from the lib folder by XData. The eleven entries
        /// must stay in step with Max_RPM700PIC.
        /// </summary>
        public static string[] m_PICAray = new string[]{
        "M 38 1 20200923",
         "M 38 2 20200923",
         "M 38 3 20200923",
         "M 38 4 20200923",
         "M 38 5 20200923",
         "M 38 6 20200923",
         "M 38 7 20200923",
         "M 38 8 20200923",
         "M 38 9 20200923",
         "M 38 A 20200923",
         "M 38 B 20200923"};

        /// <summary>
        /// Ceiling division by Max_UDPData (470): 470 bytes give 1 frame, 471 give 2 and 1000 give
        /// 3. Because integer division truncates toward zero, a count of 0 also gives 1.
        /// </summary>
        public static int gPKCount(int pCount)
        {
            return (pCount - 1) / Max_UDPData + 1;
        }

        /// <summary>
        /// Returns the extension-MCU firmware name whatever the device.
        /// </summary>
        public static string getEX_MCU_NameByID()
        {
            return DRANOVEX_EXMCU_Fimware_Name;
        }

        public static int getEX_MCU_FlagByAppID(int appID)
        {
            // Unknown app IDs fall through to 0, the same flag as AP_DRANOVEX_3606 and DRANOVEX_MCU, so the
            // result alone cannot tell such a device apart from AP_DRANOVEX_3606.
            int ret = 0;
            switch (appID)
            {
                case AppIDList.AP_DRANOVEX_3606:
                    ret = 0;
                    break;
                case AppIDList.AP_DRANOVEX_3606EX:
                    ret = DRANOVEX3606EX_MCU;
                    break;
                case AppIDList.AP_DRANOVEX_64RFM:
                    ret = RFM_MCU;
                    break;
                case AppIDList.AP_DRANOVEX_64RPM:
                    ret = RPM_MCU;
                    break;
                case AppIDList.AP_2412DS:
                    ret = DS;
                    break;
                case AppIDList.AP_AH1504:
                    ret = AH;
                    break;
                case AppIDList.AP_DSS_808:
                    ret = DS08;
                    break;
                case AppIDList.AP_AVS_RVC:
                    ret = RVC;
                    break;
                case AppIDList.AP_DSS_202:
                    ret = DS02;
                    break;
                case AppIDList.AP_AVS_BGM:
                    ret = BGM;
                    break;
                case AppIDList.AP_AVS_40D:
                    ret = AD40;
                    break;
                case AppIDList.AP_AVS_PXE:
                    ret = PXE;
                    break;
                case AppIDList.AP_RPM700:
                    ret = RPM700;
                    break;
                case AppIDList.AP_DIO16: // also 2412DS
                    ret = DS;
                    break;
                default:
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Command and GetCutData write H0–H2 at the start of a frame and the single or multi mark
        /// and End at its tail.
        /// </summary>
        public const int UTRAL_H0 = 0x01;
        public const int UTRAL_H1 = 0x20;
        public const int UTRAL_H2 = 0x03;
        public const int UTRAL_End = 0x40;
        public const int UTRAL_MultiCommand = 0x55;
        public const int UTRAL_SingleCommand = 0xAA;

        /// <summary>
        /// Written into bytes 7–8 of GetCutData frames in place of a device ID.
        /// </summary>
        public const int UTRAL_LocalID_High = 0xFF;
        public const int UTRAL_LocalID_Low = 0xFE;

        public const int F_ScanDeviceID = 0x03;

        public const int LEN_DeviceName = 16;

        public const int MIN_LEN_PACK = 15;

        /////////////////////////////////////////////////////////////////////////
        public const int F_MutiPackageFault = 0xAA;
        public const int F_MutiPackageSuccess = 0xAB;

        public const int F_LoadtoDRANOVEXZonePreset = 0x56;
        public const int F_RecallDRANOVEXZonePreset = 0x57;
        public const int F_ReturnMSGTimerConfigToPC = 0xA4;
        public const int F_LoadMSGTimerConfigFromPC = 0xA5;

        public const int Len_PK3606 = 681;
        public const int Len_PKZone3606 = 2729;

        public const int LoadToDranovex_I_len = 681;
        public const int F_LoadtoDRANOVEX3606 = 0x5A;
        public const int F_ReturnDeviceConfigToPC = 0x5B;
        public const int F_BordcastEvent = 0x85;


        /// <summary>
        /// CMDSender uses the reset and ready codes in its MCU packets and the ready and read codes
        /// in its DSP packets, and CMD_RPM700_PIC_EnterReset below in its picture packets.
        /// </summary>
        public const int CMD_MCU_EnterReset = 0xEE;
        public const int CMD_MCU_READY_PROGRAM = 0xEF;
        public const int CMD_MCU_DO_PROGRAM = 0xF0;
        public const int CMD_MCU_FINISH_PROGRAM = 0xF1;

        public const int CMD_DSP_READY_PROGRAM = 0xF2;
        public const int CMD_DSP_DO_PROGRAM = 0xF3;
        public const int CMD_Read_DSPCode = 0xF4;
        public const int CMD_DSP_UPDATE_FINISHED = 0xF5;

        public const int CMD_UpdateFinishedToPC = 0xCE;             // Update finished to pc       

        /////////////////////////////////////////////////////////////////////////
        /////////////////////////////////////////////////////////////////////////
        public const int CMD_RPM700_PIC_EnterReset = 246;


        public const int MAX_DSP_Package = 322;
        public const int MAX_DSP_Read_OneSeg = 256;
        public const int DSP_Header_index_begin = 0x0D;

        /// <summary>
        /// The frame size used by GetCutData. Max_UDPData leaves 30 bytes for header and trailer,
        /// which gives exactly the 470 bytes between offset 25 and the checksum at 495.
        /// </summary>
        public const int Max_UDPK = 500;
        public const int Max_UDPData = Max_UDPK - 30;

        public const int MaxFileWareNo = 15;

        /// <summary>
        /// Firmware flags 0 to 14, as returned by getEX_MCU_FlagByAppID. MaxFileWareNo equals their
        /// count of fifteen.
        /// </summary>
        public const int DRANOVEX_MCU = 0;
        public const int DRANOVEX_DSP = 1;
        public const int RFM_MCU = 3;
        public const int RPM_MCU = 2;
        public const int DRANOVEX3606EX_MCU = 4;
        public const int DS = 5;
        public const int AH = 6;
        public const int DS08 = 7;
        public const int RVC = 8;
        public const int DS02 = 9;
        public const int BGM = 10;
        public const int AD40 = 11;
        public const int PXE = 12;
        public const int RPM700 = 13;
        public const int DIO_DSP = 14;

        /// <summary>
        /// Sizes XData's picture buffers and segment counts, and must equal the length of
        /// m_PICAray.
        /// </summary>
        public const int Max_RPM700PIC = 11;

        /// <summary>
        /// Matches the 1024-byte segments into which XData cuts pictures.
        /// </summary>
        public const int Firmware_Max_len = 1024;
        public const int MaxFileWareNum = 25;
        //////////////////////////////
        public const int Firmware_TransLen = 1024 + 17;
        /// <summary>
        /// 1042 bytes: the 1041-byte Firmware_TransLen plus one.
        /// </summary>
        public const int Firmware_TransLenRPM700 = Firmware_TransLen+1;

        public const string INI_IP_Section = "IP-Config";
        public const string INI_KEY_IP = "DeviceIP";

        public const string INI_NAME_Section = "App-Name";
        public const string INI_SUPP_VER = "Support_Ver";
        public const string INI_NAME = "name";
        public const string INI_Firmware_Section = "Firmware-Config";
        public const string INI_CHECKED_Section = "Codis";
        public const string INI_KEY_ISCHECKED = "IsChecked";

        public const string MCU_Ver = "V1.0.0";
        public const string DSP_Ver = "V1.0.0";
        public const string RFM_Ver = "V1.0.0";
        public const string RPM_Ver = "V1.0.0";
        public const string DSM_Ver = "V1.0.0";
        public const string AHM_Ver = "V1.0.0";
        public const string DS08M_Ver = "V1.0.0";
        public const string DS02M_Ver = "V1.0.0";
        public const string RVCM_Ver = "V1.0.0";
        public const string BGMM_Ver = "V1.0.0";
        public const string AD40M_Ver = "V1.0.0";
        public const string PXEM_Ver = "V1.0.0";

        public const string Str_AMCcode = "0";
        public const string Str_AMCEcode = "0";
        public const string Str_AMCDcode = "0";
        public const string Str_AMPcode = "0";
        public const string Str_AMFcode = "0";
        public const string Str_AMSDcode = "0";//Secure Device
        public const string Str_AMHAcode = "0";//Audio HUB
        public const string Str_AMSD08code = "0";
        public const string Str_AMSD02code = "0";
        public const string Str_AMRCVcode = "0";
        public const string Str_AMBGMcode = "0";
        public const string Str_AMAD40code = "0";
        public const string Str_AMPXEcode = "0";//PXE

        public static string Name_APP = "AVS Update Tool";
        public static string INI_sec = "Setting";
        public static string Ver_AP = "1.0.0";
        public static string Supp_Ver = "1.0.0-1.0.0";

        public const string Title = "AVS Update Tool";

        /// <summary>
        /// Eighteen keys: fifteen entries followed by three V2 variants. Positions 13 and 14 hold
        /// the same key.
        /// </summary>
        public static string[] KEY_MCUVerS = { "MC_Ver_V1", "MD_Ver", "RPM_Ver", "RFM_Ver", "ExM_Ver ", "DSM_Ver", "AHM_Ver_V1", "DS08_Ver", "RVC_Ver", "DS02_Ver_V1", "BGM_Ver", "AD40_Ver", "PXE_Ver", "RP7_Ver" , "RP7_Ver"
        ,"MC_Ver_V2", "AHM_Ver_V2", "DS02_Ver_V2"};

        public static string[] KEY_CODISM = { "MC_Ecode", "MD_Ecode", "RPM_Ecode", "RFM_Ecode", "ExM_Ecode ", "DSM_Ecode", "AHM_Ecode", "DS08_Ecode", "RVC_Ecode", "DS02_Ecode", "BGM_Ecode", "AD40_Ecode", "PXE_Ecode", "RP7_Ecode" , "RP7_Ecode"};

        /// <summary>
        /// Built from the name fields above at type initialisation, in the order shown, with
        /// fifteen entries.
        /// </summary>
        public static string[] FIRMWARE_Files = { DRANOVEX_MCU_Fimware_Name, DRANOVEX_DSP_Fimware_Name, RPM_MCU_Firmware_Name, RFM_MCU_Firmware_Name, DRANOVEX_EXMCU_Fimware_Name,
           DIO24_MCU_Fimware_Name,  AH_MCU_Fimware_Name,  DS08_MCU_Fimware_Name,  RVC_MCU_Fimware_Name, DS02_MCU_Fimware_Name,  BGM_MCU_Fimware_Name,  AD40_MCU_Fimware_Name, PXE_MCU_Fimware_Name, RPM700_MCU_Fimware_Name , AVS_DIO24_DSP_Name};
    }

    /// <summary>
    /// Device application IDs in decimal. They are case labels in getEX_MCU_FlagByAppID, so two
    /// constants with the same value would stop that switch from compiling.
    /// </summary>
    public class AppIDList
    {
        public const int AP_DRANOVEX_3606 = 37;
        public const int AP_DRANOVEX_3606EX = 38;
        public const int AP_DRANOVEX_64RFM = 39;
        public const int AP_DRANOVEX_64RPM = 40;
        public const int AP_2412DS = 43;    
        public const int AP_AH1504 = 44;
        public const int AP_DSS_808 = 46;

        public const int AP_AVS_RVC = 41;
        public const int AP_AVS_BGM = 45;
        public const int AP_DSS_202 = 48;
        public const int AP_AVS_40D = 49;

        public const int AP_AVS_PXE = 54;
        public const int AP_RPM700 = 56;

        public const int AP_DIO16 = 124;        
    }
}

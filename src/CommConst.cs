/*
 * AppIDs and update command codes that UpdateProgress switches on. They are case labels of the
 * same switches, so no two AppIDs and no two command codes may be equal. The AppIDs with a firmware
 * slot agree with AppIDList; the ones without a slot take values of their own above 0xFF.
 */
using TorteDex;

namespace CommLibrary
{
    public class CommConst
    {
        public const int AVS_906_APPID = AppIDList.AP_DRANOVEX_3606;
        public const int AVS_906EX_APPID = AppIDList.AP_DRANOVEX_3606EX;
        public const int AVS_64RFM_APPID = AppIDList.AP_DRANOVEX_64RFM;
        public const int AVS_64RPM_APPID = AppIDList.AP_DRANOVEX_64RPM;
        public const int AVS_100RVC_APPID = AppIDList.AP_AVS_RVC;
        public const int AVS_DIO24_APPID = AppIDList.AP_2412DS;
        public const int ULTIMO_CODEC_APPID = AppIDList.AP_AH1504;
        public const int AVS_100BGM_APPID = AppIDList.AP_AVS_BGM;
        public const int DSS_808_APPID = AppIDList.AP_DSS_808;
        public const int ULTIMO_CODEC_T_APPID = AppIDList.AP_DSS_202;
        public const int AVS_40B_APPID = AppIDList.AP_AVS_40D;
        public const int PX60_APPID = AppIDList.AP_AVS_PXE;
        public const int RPM700_APPID = AppIDList.AP_RPM700;
        public const int DIO16_APPID = AppIDList.AP_DIO16;

        public const int AVS_40D_APPID = 0x101;
        public const int CUT_MIXER_APPID = 0x102;
        public const int LRMixer_APPID = 0x103;
        public const int E_MIXER_APPID = 0x104;
        public const int LCDMixer_APPID = 0x105;
        public const int UV22_APPID = 0x106;
        public const int VRMixer_APPID = 0x107;

        public const int FW_readylevel = LConst.CMD_MCU_READY_PROGRAM;
        public const int FW_oldframes = LConst.CMD_MCU_DO_PROGRAM;
        public const int FW_end_MCU = LConst.CMD_MCU_FINISH_PROGRAM;
        public const int FW_DSP_BIN_READERY = LConst.CMD_DSP_READY_PROGRAM;
        public const int FW_DSP_BIN_DATA = LConst.CMD_DSP_DO_PROGRAM;
        public const int FW_end_DSP = LConst.CMD_DSP_UPDATE_FINISHED;
        public const int ERROR_FLAG_BLOCK = LConst.F_MutiPackageFault;
        public const int MUTIPACKAGE_COPY = LConst.F_MutiPackageSuccess;
        // Neither may be 0xF4 (Read DSP replies) nor 0x85 or 0xEE (MainWindow.DataReceive drops those).
        public const int FW_DSP_readylevel = 0xF8;
        public const int PC_ANWSER_NOTE = 0xF9;
    }

    public enum UpdateStatus
    {
        UP_Normal = 0,
        UP_Sucess = 1,
        UP_Failer = 2,
    }
}

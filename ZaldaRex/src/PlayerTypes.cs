/*
 * Defines enumerations for player layout, video type and signal source. It also defines a flag set
 * of analog TV standards that the decoder interface sends and receives.
 */
using System;
using System.Windows;


namespace ZaldaRex
{
    public enum State
    {
        A = 1,
        B = 2
    }

    public enum ViewMode
    {
        NormalTV = 1,
        /// <summary>
        /// Values count up from NormalTV = 1, so SmallDVD is 6.
        /// </summary>
        FullscreenTV,
        SmallTV,
        NormalDVD,
        FullscreenDVD,
        SmallDVD
    }       

    internal enum PlayerState
    {
        None = 0,
        FullScreenVideo,
        LargeVideo,
        SmallVideo,
        SmallAudio,
        FullScreenTVDVD,
        LargeTVDVD,
        SmallTVDVD
    }

    internal enum VideoType
    {
        SD = 1,
        DVD,
        HD
    }

    public enum VideoSource
    {
        None = 0,
        Cable = 1,
        Antenna = 2,
        ATSC = 3
    }

    /// <summary>
    /// Flags allows combining with OR, so NTSC_M | PAL_B is 0x11.
    /// </summary>
    [Flags]
    public enum AnalogVideoStandard
    {
        None = 0,
        NTSC_M = 1,
        NTSC_M_J = 2,
        NTSC_433 = 4,

        PAL_B = 0x00000010,
        PAL_D = 0x00000020,
        PAL_G = 0x00000040,
        PAL_H = 0x00000080,
        PAL_I = 0x00000100,
        PAL_M = 0x00000200,
        PAL_N = 0x00000400,
        PAL_60 = 0x00000800,

        SECAM_B = 0x00001000,
        SECAM_D = 0x00002000,
        SECAM_G = 0x00004000,
        SECAM_H = 0x00008000,
        SECAM_K = 0x00010000,
        SECAM_K1 = 0x00020000,
        SECAM_L = 0x00040000,
        SECAM_L1 = 0x00080000,

        PAL_N_COMBO = 0x00100000,

        /// <summary>
        /// Each mask selects one family. PALMask 0x00100ff0 covers PAL_B through PAL_60 plus
        /// PAL_N_COMBO, so (value &amp; PALMask) != 0 means the value includes a PAL standard.
        /// </summary>
        NTSCMask = 0x00000007,
        PALMask = 0x00100ff0,
        SECAMMask = 0x000ff000

    }


    
}

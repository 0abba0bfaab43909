/*
 * Declares two COM interfaces that are bound through IUnknown by their GUIDs. The first reads and
 * sets an analog video decoder's TV standard, line count, horizontal locking and output enable.
 * The second finds an interface upstream of a pin and sets stream-offset sync and maximum graph
 * latency. Every method is PreserveSig, so it returns the raw HRESULT instead of throwing, and
 * callers must check it.
 */
using System;
using System.Runtime.InteropServices;

using TunerLib;


namespace ZaldaRex {
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("C6E13350-30AC-11d0-A18C-00A0C9118956")]
    public interface IAMAnalogVideoDecoder
    {
        /// <summary>
        /// The returned value can be several AnalogVideoStandard bits ORed together, so test it
        /// with the family masks.
        /// </summary>
        [PreserveSig]
        int get_AvailableTVFormats(out AnalogVideoStandard lAnalogVideoStandard);
        [PreserveSig]
        int put_TVFormat([In] AnalogVideoStandard lAnalogVideoStandard);
        [PreserveSig]
        int get_TVFormat(out AnalogVideoStandard plAnalogVideoStandard);
        /// <summary>
        /// The Bool marshalling maps a 4-byte Win32 BOOL, in which any nonzero value reads as true.
        /// </summary>
        [PreserveSig]
        int get_HorizontalLocked([MarshalAs(UnmanagedType.Bool)] out bool plLocked);
        [PreserveSig]
        int put_VCRHorizontalLocking([In, MarshalAs(UnmanagedType.Bool)] bool lVCRHorizontalLocking);
        [PreserveSig]
        int get_VCRHorizontalLocking([MarshalAs(UnmanagedType.Bool)] out bool plVCRHorizontalLocking);
        [PreserveSig]
        int get_NumberOfLines(out int plNumberOfLines);
        [PreserveSig]
        int put_OutputEnable([In, MarshalAs(UnmanagedType.Bool)] bool lOutputEnable);
        [PreserveSig]
        int get_OutputEnable([MarshalAs(UnmanagedType.Bool)] out bool plOutputEnable);
    }

    [ComImport, Guid("632105FA-072E-11d3-8AF9-00C04FB6BD3D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMGraphStreams
    {
        /// <summary>
        /// LPStruct passes riid by pointer, and the found interface comes back as an IUnknown-based
        /// object that must be cast.
        /// </summary>
        [PreserveSig]
        int FindUpstreamInterface(
            [In] TunerLib.IPin pPin,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppvInterface,
            [In] int dwFlags);

        [PreserveSig]
        int SyncUsingStreamOffset([In, MarshalAs(UnmanagedType.Bool)] bool bUseStreamOffset);

        [PreserveSig]
        int SetMaxGraphLatency([In]long rtMaxGraphLatency);
    }


}

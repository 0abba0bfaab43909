/*
 * Declares COM interop for the IE command target, the URL security manager and the shell's
 * Internet shortcut. Each interface derives from IUnknown, and its methods map to vtable slots in
 * declared order.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixdalio.WPF.Win32
{
    [StructLayout(LayoutKind.Sequential)]
    public struct OLECMD
    {
        public uint cmdID;
        public uint cmdf;
    }

    [ComImport, Guid("B722BCCB-4E68-101B-A2BC-00AA00404770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleCommandTarget
    {
        /// <summary>
        /// With PreserveSig, the HRESULT comes back as the int result instead of being turned into
        /// an exception.
        /// </summary>
        [PreserveSig]
        int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, [In, Out] OLECMD[] prgCmds, IntPtr pCmdText);

        [PreserveSig]
        int Exec(ref Guid pguidCmdGroup, uint nCmdID, OLECMDEXECOPT nCmdexecopt, ref object pvaIn, ref object pvaOut);
    }

    /// <summary>
    /// Slots before MapUrlToZone are declared so that it lands on its place in the vtable.
    /// </summary>
    [ComImport, Guid("79EAC9EE-BAF9-11CE-8C82-00AA004BA90B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInternetSecurityManager
    {
        [PreserveSig]
        int SetSecuritySite(IntPtr pSite);

        [PreserveSig]
        int GetSecuritySite(out IntPtr pSite);

        /// <summary>
        /// The zone comes back through pdwZone, and the result is the HRESULT.
        /// </summary>
        [PreserveSig]
        int MapUrlToZone([MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, out uint pdwZone, uint dwFlags);
    }

    [ComImport, Guid("CABB0DA0-DA57-11CF-9974-0020AFD79762"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUniformResourceLocatorW
    {
        /// <summary>
        /// Without PreserveSig, a failing HRESULT from SetURL is thrown as a COMException.
        /// </summary>
        void SetURL([MarshalAs(UnmanagedType.LPWStr)] string pcszURL, int dwInFlags);
    }

    /// <summary>
    /// The shell's Internet shortcut object.
    /// </summary>
    [ComImport, Guid("FBF23B40-E3F0-101B-8488-00AA003E56F8")]
    public class UniformResourceLocator
    {
    }
}

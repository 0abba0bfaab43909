/*
 * Declares Win32 constants for interop: a message value for the browse-for-folder callback and the
 * CLSCTX flags that choose where a COM object is activated; DWORD and LPDWORD are aliases for
 * UInt32.
 */
using System;
using DWORD = System.UInt32;
using LPDWORD = System.UInt32;

namespace Ixdalio.WPF.Win32
{
    /// <summary>
    /// The message a browse-for-folder callback receives once the dialog is ready.
    /// </summary>
    public enum BrowserFolderMessage : uint
    {
        BFFM_INITIALIZED = 1 
    }

    /// <summary>
    /// Bit flags meant to be ORed; each single member is a distinct power of two and the last three
    /// combine them. Example: CLSCTX_SERVER is 1|4|16 = 21 and CLSCTX_ALL is 1|2|4|16 = 23. Without
    /// a Flags attribute, ToString on a combination with no named member prints the number.
    /// </summary>
    public enum CLSCTX :uint
    {
        CLSCTX_INPROC_SERVER =                     1,
        CLSCTX_INPROC_HANDLER =                    2,
        CLSCTX_LOCAL_SERVER =                      4,
        CLSCTX_INPROC_SERVER16 =                   8,
        CLSCTX_REMOTE_SERVER =                    16,
        CLSCTX_INPROC_HANDLER16 =                 32,
        CLSCTX_RESERVED1 =                        64,
        CLSCTX_RESERVED2 =                       128,
        CLSCTX_RESERVED3 =                       256,
        CLSCTX_RESERVED4 =                       512,
        CLSCTX_NO_CODE_DOWNLOAD =                1024,
        CLSCTX_RESERVED5 =                      2048,
        CLSCTX_NO_CUSTOM_MARSHAL =              4096,
        CLSCTX_ENABLE_CODE_DOWNLOAD =           8192,
        CLSCTX_NO_FAILURE_LOG =                16384,
        CLSCTX_DISABLE_AAA =                   32768,
        CLSCTX_ENABLE_AAA =                    65536,
        CLSCTX_FROM_DEFAULT_CONTEXT =         131072,
        CLSCTX_ENABLE_CLOAKING =             1048576,
        CLSCTX_INPROC =                     (CLSCTX_INPROC_SERVER|CLSCTX_INPROC_HANDLER),
        CLSCTX_SERVER =                     (CLSCTX_INPROC_SERVER|CLSCTX_LOCAL_SERVER|CLSCTX_REMOTE_SERVER),
        CLSCTX_ALL =                        (CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER )
    }
}

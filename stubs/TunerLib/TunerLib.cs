// Stand-in for the TV tuning type library (TunerLib): the program names IPin only as a parameter
// type of its own DirectShow declarations, so the interface is declared with no members.
using System.Runtime.InteropServices;

namespace TunerLib
{
    [ComImport, Guid("56A86891-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPin
    {
    }
}

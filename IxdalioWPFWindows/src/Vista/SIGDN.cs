/*
 * Lists the name forms that can be asked of a shell item; native code reads these exact values, so
 * none may be changed.
 */
namespace Ixdalio.WPF.Windows.Vista
{
	internal enum SIGDN
	{
		SIGDN_DESKTOPABSOLUTEEDITING = -2147172352,
		SIGDN_DESKTOPABSOLUTEPARSING = -2147319808,
		SIGDN_FILESYSPATH = -2147123200,
		SIGDN_NORMALDISPLAY = 0,
		SIGDN_PARENTRELATIVEEDITING = -2147282943,
		SIGDN_PARENTRELATIVEFORADDRESSBAR = -2147368959,
		SIGDN_PARENTRELATIVEPARSING = -2147385343,
		SIGDN_URL = -2147057664
	}
}

using System.Runtime.InteropServices;

namespace Ixdalio.WPF.Windows.Vista
{
	/// <summary>
	/// Only the interface id is used: the item is handed straight on to the thumbnail cache.
	/// </summary>
	[ComImport, Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IShellItem
	{
	}
}

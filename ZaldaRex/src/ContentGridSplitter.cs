using System.Windows.Controls;

namespace ZaldaRex
{
	/// <summary>
	/// The splitter between the sidebar and the content column.
	/// </summary>
	public class ContentGridSplitter : GridSplitter
	{
	}
}

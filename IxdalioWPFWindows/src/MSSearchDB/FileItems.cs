using System.Collections.Generic;

namespace Ixdalio.WPF.Windows.MSSearchDB
{
    /// <summary>
    /// The files a query found.
    /// </summary>
    public class FileItems : List<FileItem>
    {
    }
}

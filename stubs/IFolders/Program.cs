// Stand-in for IFolders.exe, the tool that changes which folders Windows Search indexes. It lets
// the user pick a folder and exits with 1 when one was chosen (the index location changed) and 0
// when the user cancelled; it does not change the index itself.
using System.Windows.Forms;

namespace IFolders
{
    static class Program
    {
        [System.STAThread]
        static int Main()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = "Choose a folder with your pictures, music or videos.";
                return dialog.ShowDialog() == DialogResult.OK ? 1 : 0;
            }
        }
    }
}

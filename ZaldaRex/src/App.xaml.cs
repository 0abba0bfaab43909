using System;
using System.IO;
using System.Windows;
using Ixdalio.WPF.Windows;

namespace ZaldaRex
{
    /// <summary>
    /// Starts logging to the program's log file, lets WndMsgFilter see the keys pressed in the
    /// hosted browser and player, then opens MainWindow (StartupUri) as the first window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            LogFile.Setup(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "LANLETRA", "ALE", "ALE.log"));
            System.Windows.Forms.Application.AddMessageFilter(new WndMsgFilter());
            base.OnStartup(e);
        }
    }
}

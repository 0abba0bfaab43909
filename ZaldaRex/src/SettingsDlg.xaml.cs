/*
 * The constructor copies the current Settings.Default values into the check boxes and text boxes.
 * OK writes them back, saves, sets WasOkClicked and closes. The folders button runs the external
 * tool and can only ever set IsIndexLocationChanged. The caller reads both flags after the window
 * closes; closing it any other way leaves WasOkClicked false and nothing saved.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using Ixdalio.WPF.Windows;
using ZaldaRex.Properties;

namespace ZaldaRex
{
    /// <summary>
    /// Edits the user settings the main window re-reads after OK, and hands the choice of indexed
    /// folders to IFolders.exe beside the program; a non-zero exit code means the folders changed.
    /// </summary>
    public partial class SettingsDlg : Window
    {
        private bool _WasOkClicked = false;
        private bool _IsIndexLocationChanged = false;

        public SettingsDlg()
        {
            InitializeComponent();

            _AutoOrbLoginChkbox.IsChecked = Settings.Default.AutoOrbLogin;
            _RememberOrbLoginChkbox.IsChecked = Settings.Default.RememberOrbLogin;
            _HideMusicChkbox.IsChecked = Settings.Default.HideMusicLessThan;
            _HideMusicLengthText.Text = Settings.Default.HideMusicLength.ToString();
            _HideVideoChkbox.IsChecked = Settings.Default.HideVideoLessThan;
            _HideVideoLengthText.Text = Settings.Default.HideVideoLength.ToString();
            _HidePhotoChkbox.IsChecked = Settings.Default.HidePhotoLessThan;
            _HidePhotoWidthText.Text = Settings.Default.HidePhotoWidth.ToString();

            _IndexedFoldersBtn.Click += new RoutedEventHandler(_IndexedFoldersBtn_Click);
            _OKBtn.Click += new RoutedEventHandler(_OKBtn_Click);
        }

        public bool WasOkClicked
        {
            get { return _WasOkClicked; }
        }

        public bool IsIndexLocationChanged
        {
            get { return _IsIndexLocationChanged; }
        }

        void _IndexedFoldersBtn_Click(object sender, RoutedEventArgs e)
        {
            // The tool is looked for in the entry program's folder, not the current directory.
            string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            try
            {
                using (Process proc = Process.Start(Path.Combine(dir, "IFolders.exe")))
                {
                    // Waiting here blocks this dialog until the tool exits, so its exit code is
                    // known before the user can press OK.
                    proc.WaitForExit();
                    // The flag is set but never cleared. If a first run exits with 1 and a second
                    // run with 0, a change is still reported.
                    if (proc.ExitCode != 0)
                    {
                        _IsIndexLocationChanged = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A tool that is missing or fails to start is only logged, and the flag keeps its
                // value.
                LogFile.LogLine("SettingsDlg::_IndexedFoldersBtn_Click", "threw an exception", ex);
            }
        }

        /// <summary>
        /// A length that is not a number keeps the stored value.
        /// </summary>
        void _OKBtn_Click(object sender, RoutedEventArgs e)
        {
            int value;
            // IsChecked is a nullable bool; comparing with true turns an indeterminate (null) box
            // into false.
            Settings.Default.AutoOrbLogin = _AutoOrbLoginChkbox.IsChecked == true;
            Settings.Default.RememberOrbLogin = _RememberOrbLoginChkbox.IsChecked == true;
            Settings.Default.HideMusicLessThan = _HideMusicChkbox.IsChecked == true;
            // Any whole number in Int32 range is stored as typed, including 0 or a negative such
            // as -3.
            if (int.TryParse(_HideMusicLengthText.Text, out value))
                Settings.Default.HideMusicLength = value;
            Settings.Default.HideVideoLessThan = _HideVideoChkbox.IsChecked == true;
            if (int.TryParse(_HideVideoLengthText.Text, out value))
                Settings.Default.HideVideoLength = value;
            Settings.Default.HidePhotoLessThan = _HidePhotoChkbox.IsChecked == true;
            if (int.TryParse(_HidePhotoWidthText.Text, out value))
                Settings.Default.HidePhotoWidth = value;
            // All the assignments above are persisted in one Save, before the flag is set and the
            // window closes.
            Settings.Default.Save();

            _WasOkClicked = true;
            Close();
        }
    }
}

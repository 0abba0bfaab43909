/*
 * Shows the about box. It holds a fixed notice, a blank line and one version line for each of four
 * files in the entry assembly's directory, along with the application version and build read from
 * settings. All text is built in the constructor, and the dialog closes on OK or Escape.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Text;

namespace ZaldaRex.Dialogs
{
    public partial class AboutDlg : Window
    {
        public AboutDlg()
        {
            InitializeComponent();

            // The notice, the blank line and the file versions are collected here and assigned to
            // the text block once, at the end of the constructor.
            StringBuilder aboutInfo = new StringBuilder();
            aboutInfo.AppendLine("© 2008 Contoso Media Ltd.  All rights reserved.  Contoso, the Contoso logo, Contoso Player and combinations thereof are trademarks of Contoso Media Ltd. in the United States and/or other jurisdictions. This software is protected by copyright law and international treaties.");
            aboutInfo.AppendLine();

            #region Get Version Build
            AddFileVersions(aboutInfo);
#endregion

#region Fill in About and Version info
            // Displays as Version (Build). For example, settings values 2.1 and 345 give "2.1
            // (345)".
            _VersionText.Text = ZaldaRex.Properties.Settings.Default.Version + " (" + ZaldaRex.Properties.Settings.Default.Build + ")";
            _AboutInfoText.Text = aboutInfo.ToString();
#endregion

            //Hook up OK button
            _OKBtn.Click += new RoutedEventHandler(_OKBtn_Click);
        }

        void _OKBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Files are looked up beside the entry assembly, not in the current directory, and listed
        /// in this fixed order. Each file must exist there, because GetVersionInfo throws for a
        /// missing file and the constructor would then fail.
        /// </summary>
        private void AddFileVersions(StringBuilder builder)
        {
            string dir = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            AddFileVersion(System.IO.Path.Combine(dir, "ALE.exe"), builder);
            AddFileVersion(System.IO.Path.Combine(dir, "WPFCommonUI.dll"), builder);
            AddFileVersion(System.IO.Path.Combine(dir, "IFolders.exe"), builder);
            AddFileVersion(System.IO.Path.Combine(dir, "BrowserHelper.dll"), builder);
        }

        private void AddFileVersion(string filePath, StringBuilder builder)
        {
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(filePath);
            builder.AppendLine(String.Format("{0} - {1}.{2}.{3}.{4}", System.IO.Path.GetFileName(filePath), fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart, fileVersionInfo.FileBuildPart, fileVersionInfo.FilePrivatePart));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // User has pressed the ESC key on the keyboard.
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}

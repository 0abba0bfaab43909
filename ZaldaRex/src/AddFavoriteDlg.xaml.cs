/*
 * Lets the user save a URL as a favorite, under a name, in a chosen folder of the user's Favorites
 * directory. The constructor fills the folder combo box with the Favorites root and every folder
 * beneath it, and each deeper level is indented further. The New Folder button rebuilds that list
 * after a folder is created and then selects the new folder. Add checks the name for invalid
 * file-name characters, passes the URL, folder path and name to the object set through the
 * Favorites property, and closes the dialog. The Add button is enabled only while the name box
 * holds text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.IO;
using Ixdalio.WPF.Windows.IESupport;
using System.Security.Permissions;

namespace ZaldaRex
{
    /// <summary>
    /// Interaction logic for AddFavoriteDlg.xaml
    /// </summary>
    public partial class AddFavoriteDlg : Window
    {
        /// <summary>
        /// Receives the new favorite in the Add handler. It is set only through the Favorites
        /// property and must be non-null by the time Add is clicked with a valid name and a
        /// selected folder.
        /// </summary>
        Favorites _Favs;
        /// <summary>
        /// Flat list bound to the combo box: every folder in depth-first order, with the indent
        /// growing by 16 for each level below the root.
        /// </summary>
        List<FavoriteDir> _FavoriteDirs;
        string _Url;

        public AddFavoriteDlg()
        {
            InitializeComponent();
            
            _NameTextbox.TextChanged += new TextChangedEventHandler(_NameTextbox_TextChanged);
            
            _FavoriteDirs = new List<FavoriteDir>();
            // The root goes in first at indent 0, so it is always the first combo box entry.
            // AddFavoriteDirs then appends its descendants after it.
            string favDir = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
            _FavoriteDirs.Add(new FavoriteDir(favDir,0));
            AddFavoriteDirs(favDir, 16/*IndentInterval*/);

            _FoldersCombobox.ItemsSource = _FavoriteDirs;

            _AddBtn.Click += new RoutedEventHandler(_AddBtn_Click);
            _NewFolderBtn.Click += new RoutedEventHandler(_NewFolderBtn_Click);
            _CancelBtn.Click += new RoutedEventHandler(_CancelBtn_Click);

            //_AddBtn is enabled if there is text in _NameTextbox
            EnableDisableAddButton();
        }

        void _CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Preview key events tunnel from the window down, so Escape closes the dialog even when
        /// the focused control would handle the key itself.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // User has pressed the ESC key on the keyboard.
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        void _NameTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            EnableDisableAddButton();         
        }

        /// <summary>
        /// Called from the constructor for the starting text and again on every text change. Only a
        /// null or empty name disables Add, so a name of spaces is accepted here and checked only
        /// for invalid characters when Add is clicked.
        /// </summary>
        void EnableDisableAddButton()
        {
            if (String.IsNullOrEmpty(_NameTextbox.Text))
            {
                //Disable Add btn if there is not favorite name
                _AddBtn.IsEnabled = false;
            }
            else
            {
                //Enable Add if there is a favorite name
                _AddBtn.IsEnabled = true;
            }
        }

        private void _NewFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            CreateFavoriteFolderDlg createFolderDlg = new CreateFavoriteFolderDlg();
            createFolderDlg.Owner = this;

            createFolderDlg.ShowDialog();

            if (createFolderDlg.FolderCreated)
            {
                // The same List instance is assigned again, and a List raises no change
                // notifications. Clearing ItemsSource first makes the combo box re-read the
                // rebuilt list instead of keeping the old entries.
                _FoldersCombobox.ItemsSource = null;
                _FavoriteDirs.Clear();
                
                string favDir = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
                _FavoriteDirs.Add(new FavoriteDir(favDir,0));
                AddFavoriteDirs(favDir, 16/*IndentInterval*/);

                _FoldersCombobox.ItemsSource = _FavoriteDirs;

                //Now select the newly created folder
                foreach (FavoriteDir dir in _FavoriteDirs)
                {
                    // Paths are compared without regard to case, matching how Windows treats
                    // folder names. The loop stops at the first match.
                    if (dir.FolderPath.Equals(createFolderDlg.FolderPath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        _FoldersCombobox.SelectedItem = dir;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Recursive and depth-first: each subfolder is added before its own children, so a child
        /// always follows its parent. For example, the root is at 0, Favorites\A at 16 and
        /// Favorites\A\B at 32, followed by Favorites\C at 16.
        /// </summary>
        private void AddFavoriteDirs(string favDir, int indentLevel)
        {
            string[] favDirs = System.IO.Directory.GetDirectories(favDir); 
            foreach (string subDir in favDirs)
            {
                _FavoriteDirs.Add(new FavoriteDir(subDir,indentLevel));
                AddFavoriteDirs(subDir, indentLevel + 16/*IndentInterval*/);
            }
        }

        private void _AddBtn_Click(object sender, RoutedEventArgs e)
        {
            FavoriteDir favDir = _FoldersCombobox.SelectedItem as FavoriteDir;       
            // With no folder selected nothing is added and the dialog stays open, as in the folder
            // dialog.
            if (favDir == null)
            {
                return;
            }
            
            // The name is checked here because text typed by the user is not stripped of invalid
            // file-name characters, unlike text passed in through FavoriteName.
            if( _NameTextbox.Text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0 )
            {
                // this String is created in an event where we can use TryFindResource instead of FindResource
                // The dialog stays open so the name can be corrected.
                MessageBox.Show(this, (string)this.TryFindResource("StrInvalidChars"), Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                _Favs.Add(_Url, favDir.FolderPath, _NameTextbox.Text);
                this.Close();
            }
        }

        /// <summary>
        /// Removes every occurrence of each invalid file-name character. For example, "News:
        /// Today?" becomes "News Today".
        /// </summary>
        string TrimBadFileNameChars(string instring)
        {
            char[] charBadChars = Path.GetInvalidFileNameChars();
            foreach (char c in charBadChars)
            {
                instring = instring.Replace(c.ToString(), "");
            }
            return instring;
        }

        /// <summary>
        /// Write-only. A null or empty value leaves the name box empty, so Add stays disabled.
        /// </summary>
        public string FavoriteName
        {
            set
            {
                if(String.IsNullOrEmpty(value))
                {
                    _NameTextbox.Text = null;
                }
                else
                {
                    _NameTextbox.Text = TrimBadFileNameChars(value);
                }
            }
        }

        /// <summary>
        /// Write-only. The value is stored as given and passed unchanged to Favorites.Add.
        /// </summary>
        public string FavoriteUrl
        {
            set
            {
                _Url = value;
            }
        }

        public Favorites Favorites
        {
            get
            {
                return _Favs;
            }
            set
            {
                _Favs = value;
            }
        }
    }
}

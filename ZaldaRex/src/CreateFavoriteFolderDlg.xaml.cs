using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace ZaldaRex
{
    public partial class CreateFavoriteFolderDlg : Window
    {
        #region Public Members
        public bool FolderCreated { get { return _FolderCreated; } }
        public string FolderPath { get { return _FolderCreatedPath; } }
        #endregion

        #region Private Members
        private bool _FolderCreated = false;
        private string _FolderCreatedPath = null;
        private List<FavoriteDir> _FavoriteDirs;
        #endregion

        #region Con/Destructors
        /// <summary>
        /// Dialog that creates a subfolder under the Internet Explorer Favorites folder. Callers
        /// read FolderCreated and FolderPath after ShowDialog returns.
        /// </summary>
        public CreateFavoriteFolderDlg()
        {
            InitializeComponent();

            _NameTextbox.TextChanged += new TextChangedEventHandler(_NameTextbox_TextChanged);

            //Get all Internet Explorer Favorite folders
            string fav = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
            _FavoriteDirs = new List<FavoriteDir>();
            // The Favorites root is listed first at indent 0 so it can be chosen as the parent.
            // Each deeper level adds 16, e.g. Favorites\A\B is indented 32.
            _FavoriteDirs.Add(new FavoriteDir(fav, 0));
            AddFavoriteDirs(fav, 16/*IndentInterval*/);

            //Hook up buttons
            _CreateFolderBtn.Click += new RoutedEventHandler(_CreateFolderBtn_Click);
            _CancelBtn.Click += new RoutedEventHandler(_CancelBtn_Click);

            //Hook up Folders ComboBox
            _FoldersCombobox.ItemsSource = _FavoriteDirs;
        }
        #endregion

        private void _NameTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a non-empty name enables Create. A name made only of spaces still passes this
            // check.
            if (String.IsNullOrEmpty(_NameTextbox.Text))
            {
                //Disable OK btn
                _CreateFolderBtn.IsEnabled = false;
            }
            else
            {
                //Enable Ok btn
                _CreateFolderBtn.IsEnabled = true;
            }
        }

        private void _CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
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

        void _CreateFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            if(CreateFolder())
            {
                // Set only after CreateFolder succeeds, so FolderPath is meaningful whenever
                // FolderCreated is true.
                _FolderCreated = true;
                this.Close();
            }
        }

        /// <summary>
        /// Depth-first walk: each folder is followed directly by its descendants, so the combo box
        /// order mirrors the folder tree.
        /// </summary>
        private void AddFavoriteDirs(string favDir, int indentLevel)
        {
            string[] favDirs = System.IO.Directory.GetDirectories(favDir);
            foreach (string subDir in favDirs)
            {
                _FavoriteDirs.Add(new FavoriteDir(subDir, indentLevel));
                AddFavoriteDirs(subDir, indentLevel + 16/*IndentInterval*/);
            }
        }

        private bool CreateFolder()
        {
            bool created = false;

            // With no parent folder selected nothing is created and the dialog stays open.
            if (_FoldersCombobox.SelectedItem != null)
            {
                // GetInvalidFileNameChars includes the path separators, and a name of dots only
                // would name the folder itself or its parent, so the new folder can only be a
                // direct child of the selected folder.
                if (_NameTextbox.Text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0 || _NameTextbox.Text.Trim('.').Length == 0)
                {
                    MessageBox.Show(this, (string)this.TryFindResource("StrInvalidChars"), Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);                    

                }
                else
                {
                    FavoriteDir favDir = _FoldersCombobox.SelectedItem as FavoriteDir;
                    string newDir = System.IO.Path.Combine(favDir.FolderPath, _NameTextbox.Text);
                    // CreateDirectory does not fail when the folder already exists, so an existing
                    // name still counts as created. A name Windows refuses, such as a device name or
                    // one too long, is reported and the dialog stays open.
                    try
                    {
                        System.IO.Directory.CreateDirectory(newDir);
                        _FolderCreatedPath = newDir;
                        created = true;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, ex.Message, Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            return created;
        }
    }    
}

/*
 * Builds a tree of Favorite entries that mirrors the user's Favorites folder, with each folder's
 * subfolders listed before its .url shortcut files. It also writes new internet shortcuts into
 * that folder through COM. Items is null until Load has run. Load then raises PropertyChanged for
 * "Items" so bindings refresh.
 */
namespace Ixdalio.WPF.Windows.IESupport
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Ixdalio.WPF.Win32;
    using Com = System.Runtime.InteropServices.ComTypes;

    public class Favorites : INotifyPropertyChanged
    {
        private Favorite _RootFavorite;

        public Favorites()
        {
            _RootFavorite = null;
        }

        /// <summary>
        /// Throws away any earlier tree and reads the whole folder again from disk.
        /// </summary>
        public void Load()
        {
            string favPath =
                System.Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
            _RootFavorite = new Favorite("Root", favPath, true);

            LoadFavoriteDir(_RootFavorite);
            NotifyPropertyChanged("Items");
        }

        /// <summary>
        /// Writes a new shortcut file. directory is relative to the Favorites folder, and null or
        /// empty means the top level. The loaded tree is not updated and no change event is raised,
        /// so the new entry shows in Items only after another Load.
        /// </summary>
        public void Add(string url, string directory, string name)
        {
            // Creates the COM shortcut object, sets its URL, then saves it as a file through its
            // IPersistFile interface.
            IUniformResourceLocatorW internetShortcut =
                (IUniformResourceLocatorW)new UniformResourceLocator();

            internetShortcut.SetURL(url, 0);
            string fileName = name + ".url";

            string favPath =
                System.Environment.GetFolderPath(Environment.SpecialFolder.Favorites);

            string fullPath;
            if (!string.IsNullOrEmpty(directory))
                fullPath = System.IO.Path.Combine(favPath, directory);
            else
                fullPath = favPath;
            fullPath = System.IO.Path.Combine(fullPath, fileName);

            Com.IPersistFile file = internetShortcut as Com.IPersistFile;
            file.Save(fullPath, true);
        }

        /// <summary>
        /// Goes depth first: each subfolder's own contents are filled in before it is added to its
        /// parent.
        /// </summary>
        private void LoadFavoriteDir(Favorite dirFav)
        {
            string[] dirs =
                System.IO.Directory.GetDirectories(dirFav.FilePath);
            foreach(string dir in dirs)
            {
                Favorite dirNew =
                    new Favorite(System.IO.Path.GetFileName(dir), dir, true);
                LoadFavoriteDir(dirNew);
                dirFav.Items.Add(dirNew);
            }

            string[] files =
                System.IO.Directory.GetFiles(dirFav.FilePath);
            foreach(string file in files)
            {
                // Only files ending in .url, in any letter case, become entries, named by the file
                // name without its extension; other files are ignored.
                if (file.EndsWith(".url", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    Favorite fav =
                        new Favorite(System.IO.Path.GetFileNameWithoutExtension(file), file, false);

                    dirFav.Items.Add(fav);
                }
            }
        }

        public List<Favorite> Items
        {
            get
            {
                if (_RootFavorite != null)
                    return _RootFavorite.Items;

                return null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}

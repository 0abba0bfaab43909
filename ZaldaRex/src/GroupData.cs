using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.ComponentModel;
using Ixdalio.WPF.Windows.MSSearchDB;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZaldaRex
{
    /// <summary>
    /// This class contains the information that will be used in the GroupDescription.GroupText
    /// property and item templates that might be used with it
    /// </summary>
	public class GroupData:INotifyPropertyChanged
	{
		private string _Name = null;
		private string _Title = null;
		private string _Description = null;
		private DefaultIcon _DefaultIcon = DefaultIcon.None;
		private ImageSource _Icon = null;
		private string _IconUrl = null;
		/// <summary>
		/// Counts icon attempts made by FileItemGroupDescription, which stops after the first one
		/// so each group tries to load its icon only once.
		/// </summary>
		private int _IconTryCount = 0;

		/// <summary>
		/// Group item constructor. The group data will be selected by the FileItemGroupDescription
		/// class from the folder and orb file items.
		/// </summary>
		/// <param name="name">The name that identifies the group</param>
		/// <param name="title">The title to display for the group item</param>
		/// <param name="description">A supplementary description to display for the group item</param>
		/// <param name="defaultIcon">The icon to show while the group has no icon of its own</param>
        public GroupData( string name, string title, string description, DefaultIcon defaultIcon )
        {
			_Name = name;
            _Title = title;
            _Description = description;
			_DefaultIcon = defaultIcon;
			_Icon = null;
			_IconTryCount = 0;
        }

        public string Name
        {
            get { return _Name; }
        }

		
        /// <summary>
        /// While _Icon is null, each read builds a new placeholder: a folder image for
        /// DefaultIcon.Folder, otherwise the unknown artist/album image. Placeholders are never
        /// stored.
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                ImageSource icon = null;
                
                if (_Icon == null)
                {
                    if (DefaultIcon == DefaultIcon.Folder)
                    {
                        icon = new BitmapImage( new Uri("pack://application:,,,/Resources/FolderIcon.png") );
                    }
                    else
                    {
                        icon = new BitmapImage( new Uri("pack://application:,,,/Resources/UnknownArtistAlbum.png") );
                    }

                    // With a URL set, a loaded bitmap becomes the icon at once. One still
                    // downloading returns the placeholder, and DownloadCompleted stores the real
                    // image later.
                    if (_IconUrl != null)
                    {
                        BitmapImage b = new BitmapImage(new Uri(_IconUrl, UriKind.Absolute));
                        if (!b.IsDownloading)
                        {
                            _Icon = b;
                        }
                        else
                        {
                            b.DownloadCompleted += icon_DownloadCompleted;
                            return icon;
                        }
                    }
                    else
                    {
                        return icon;
                    }
                }

                return _Icon;
            }
            set
            {
                _Icon = value;
            }
        }

        /// <summary>
        /// Unhooks itself so the handler runs once per bitmap and the bitmap no longer holds a
        /// reference to this group.
        /// </summary>
        void  icon_DownloadCompleted(object sender, EventArgs e)
        {
            BitmapImage b = sender as BitmapImage;
            b.DownloadCompleted -= icon_DownloadCompleted;
            _Icon = b;
            // Raising "Icon" makes bindings read the getter again, which now returns the stored
            // bitmap instead of a placeholder.
            NotifyPropertyChanged("Icon");
        }

        /// <summary>
        /// Only stores the URL. The download starts on the next read of Icon, and only while no
        /// icon has been set.
        /// </summary>
        public void SetIconUrl(string url)
        {
            _IconUrl = url; 
        }

		/// <summary>
		/// True only once a real icon is set, because placeholders are never written to _Icon.
		/// </summary>
		public bool HasItemIcon
		{
			get { return _Icon != null; }
		}

		public int IconTryCount
		{
			get { return _IconTryCount; }
			set { _IconTryCount = value; }
		}

		public string Title
		{
			get { return _Title; }
		}

		public string Description
		{
			get { return _Description; }
		}

		public DefaultIcon DefaultIcon
		{
			get { return _DefaultIcon; }
		}
		#region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged( string info )
        {
            if (PropertyChanged != null)
            {
                PropertyChanged( this, new PropertyChangedEventArgs( info ) );
            }
        }
        #endregion
    }

	/// <summary>
	/// Keeps one GroupData per lower-cased group name, so every item in a group shares the same
	/// instance, title and icon.
	/// </summary>
	public class FileItemGroupDescription : PropertyGroupDescription
	{
		private Dictionary<string, GroupData> _Groups;

		public FileItemGroupDescription( string propName )
            : base( propName )
		{
			_Groups = new Dictionary<string, GroupData>();
		}

		/// <summary>
		/// Groups match on Name, ignoring case. Anything that is not a GroupData never matches.
		/// </summary>
		public override bool NamesMatch( object groupName, object itemName )
		{
			GroupData gData = groupName as GroupData;
			GroupData iData = itemName as GroupData;
			bool ret = false;

			if (gData != null && iData != null)
			{
				ret = (String.Compare( gData.Name, iData.Name, true ) == 0);
			}

			return ret;
		}

		/// <summary>
		/// The grouped property must yield a string or a DateTime, or null. Any other type throws
		/// InvalidCastException on the cast below. A null name returns null.
		/// </summary>
		public override object GroupNameFromItem( object item, int level, System.Globalization.CultureInfo culture )
		{
			GroupData data = null;
			object oName = base.GroupNameFromItem( item, level, culture );
			String sName;

			// A photo taken on 14 June 2008 groups under "2008".
			if (oName is DateTime)
			{
				// PhotoTaken date returns a special data object
				sName = ((DateTime)oName).Year.ToString();
			}
			else
			{
				sName = (String)oName;
			}

			if (sName != null)
			{
				// "Rock" and "rock" share one key. The first item seen supplies the group's Name,
				// title and description.
				String lName = sName.ToLower();
				IFileItem h = item as IFileItem;

				if (!_Groups.TryGetValue( lName, out data ))
	            {
	                string title = null, description = null;
	                DefaultIcon defIcon = DefaultIcon.Folder;

	                // For any other property name, title and description stay null and the default
	                // icon is Folder.
	                if (PropertyName.Equals( "FolderPath", StringComparison.CurrentCultureIgnoreCase ))
	                {
	                    // For "C:\Music\Jazz" the title is "Jazz".
	                    title = System.IO.Path.GetFileName( h.FolderPath );

						// The description holds the full path of the folder.
						// That should help make the folders more identifiable
						// when the ungrouped items are hidden.
						description = h.FolderPath;

	                    defIcon = DefaultIcon.Folder;
	                }
                    else if (PropertyName.Equals( "MusicAlbumArtist", StringComparison.CurrentCultureIgnoreCase ))
                    {
						title = h.MusicAlbumArtist;
                        description = null;
						defIcon = DefaultIcon.UnknownMusic;
                    }
                    else if (PropertyName.Equals( "MusicAlbumTitle", StringComparison.CurrentCultureIgnoreCase ))
                    {
						title = h.MusicAlbumTitle;
						description = h.MusicAlbumArtist;
						defIcon = DefaultIcon.UnknownMusic;
                    }
					else if (PropertyName.Equals( "PhotoDateTaken", StringComparison.CurrentCultureIgnoreCase ))
					{
						title = sName;
						defIcon = DefaultIcon.Folder;
					}

	                data = new GroupData( sName, title, description, defIcon );
					_Groups.Add( lName, data );
	            }

				// Icons are only tried for artist and album grouping. The try count rises after
				// the first music item whether or not an icon was found.
				if (!data.HasItemIcon && data.IconTryCount < 1)
				{
					// Icons are loaded for each item that gets to here, and its
					// only the first item that will actually load the icon. Its a lot
					// simpler to do that then it is to intercept the pullLoadThread
					// results and then dispatch back to the UI, but it does suck to load
					// icons for groups that arent going to use them.
					if ((PropertyName.Equals( "MusicAlbumArtist", StringComparison.CurrentCultureIgnoreCase )) ||
                        (PropertyName.Equals("MusicAlbumTitle" , StringComparison.CurrentCultureIgnoreCase )))
					{
						if (item is FileItem)
						{
							FileItem fi = item as FileItem;
							ImageSource icon = h.GetIconNow();

                            // For folders with music files, the icon lookup will return a 'default' icon supplied by shell
                            // system. Only use the music folder icon if its not the same as the unknown artist icon.
							if (icon != fi.DefaultIcon)
							{
								data.Icon = icon;
							}
						}
                        else if (item is OrbFileItem)
                        {
                            // OrbFileItems have the Url
                            OrbFileItem og = item as OrbFileItem;
                            // The URL is only stored here. The download happens later, when the
                            // Icon getter is read.
                            data.SetIconUrl( og.IconUrl );
                        }
						data.IconTryCount += 1;
					}
				}
			}
			
			return data;
		}
	}
}

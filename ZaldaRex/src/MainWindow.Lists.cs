/*
 * Drives the main window's media lists. It switches the current collection view between a flat
 * list and folder, year, artist or album groupings, filters its items, and reacts when the user
 * picks a file or a group. Each Show method follows the same order: start the loading indicator,
 * pick title bindings and item templates, reset grouping and sorting on the view, clear the search
 * box, set _ShowGroupKey and _ShowGroupType, call RefreshFilter, then give the view or its Groups
 * to whichever list the cover flow toggle selects. FilterTracks reads the state set this way.
 * Picking a group narrows the list to that group's items, and picking a file plays it or opens it
 * in the photo viewer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using ZaldaRex.Properties;
using Microsoft.Win32;
using Ixdalio.WPF.Windows;
using Ixdalio.WPF.Windows.Controls;
using Ixdalio.WPF.Windows.MSSearchDB;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace ZaldaRex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Event Handlers
        /// <summary>
        /// Acts on a file the user picked, and the action depends on _ViewState. Video and music
        /// clear the track listing's playing list, make the picked file the view's current item and
        /// play it. Photo makes it current and shows it in the photo viewer. A null file is
        /// ignored.
        /// </summary>
        private void FileSelected(IFileItem file)
        {
            if (file == null)
                return;

            // Clears any photo error left from an earlier selection before a new item is shown.
            ShowPhotoError(false);

            var collectionView = GetCurrentCollectionView();

            switch (_ViewState)
            {
                case ViewState.Video:
                    _TrackListing.ClearPlayingList();

                    // The player is switched to the large video layout only when the large frame
                    // is not already showing.
                    if (!_LargeMediaPlayerFrame.IsVisible)
                        this.PlayerState = PlayerState.LargeVideo;

                    // Records which sub view the playing video came from, so that later code can
                    // tell it apart from the sub view now on screen.
                    _PlayingVideoSubViewSource = _SubViewState;

                    collectionView.MoveCurrentTo(file);
                    PlayCurrentItem(false);

                    break;
                case ViewState.Photo:

                    // The old image is cleared only when a different photo is picked, so picking
                    // the photo already shown does not make the display flicker.
                    if (collectionView.CurrentItem != file)
                        _ImageContentCtrl.ClearDisplay();

                    ClearCategoryListContent();

                    if (collectionView != null)
                    {
                        try
                        {
                            collectionView.MoveCurrentTo(file);

                            // Enables the previous and next buttons from the new position. For
                            // example, with 10 photos, position 0 disables Previous and position 9
                            // disables Next.
                            _PreviousPhotoBtn.IsEnabled = collectionView.CurrentPosition > 0;
                            _NextPhotoBtn.IsEnabled = collectionView.CurrentPosition < collectionView.Count - 1;

                            // The viewer binds to the whole collection view rather than one file,
                            // so moving the view's current item later changes the photo shown.
                            _PhotoViewer.DataContext = collectionView;
                        }
                        catch (Exception ex)
                        {
                            LogFile.LogLine("MainWindow::FileSelected", "Failed to setting current photo", ex);
                            ShowPhotoError(true);
                        }

                        // The viewer timeline begins even after a failure, so the error message
                        // appears inside the viewer.
                        Storyboard showPhotoTimeline = this.TryFindResource("ShowPhotoViewerTimeline") as Storyboard;
                        showPhotoTimeline.Begin(this);
                    }
                    break;
                case ViewState.Music:
                    _TrackListing.ClearPlayingList();

                    // Music uses the small audio layout, but only when the large frame is hidden;
                    // otherwise the large frame stays as it is.
                    if (!_LargeMediaPlayerFrame.IsVisible)
                        this.PlayerState = PlayerState.SmallAudio;

                    collectionView.MoveCurrentTo(file);

                    PlayCurrentItem(true);

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Opens a group picked in a grouped list. The group's Name is read as GroupData. In photo
        /// mode its Name becomes the folder or year key, depending on the group-by-directory
        /// toggle. In other modes the group and its items go to the track listing, which is then
        /// animated into view.
        /// </summary>
        private void GroupSelected(CollectionViewGroup group)
        {
            GroupData gData = group.Name as GroupData;

            if (_ViewState == ViewState.Photo)
            {
                if (_GroupByDirectoryBtn.IsChecked == true)
                {
                    ShowPhotosInFolder(gData.Name);
                }
                else
                {
                    ShowPhotosInYear(gData.Name);
                }
            }
            else
            {
                _TrackListing.DataContext = new TrackListingData(group.Name as GroupData, group.Items);
                var showPlayerStateStoryBoard = this.TryFindResource("ShowTrackListingTimeline") as Storyboard;
                showPlayerStateStoryBoard.Begin(this);
            }
        }

        /// <summary>
        /// Logs an image load failure with the image's source. The path stays empty when the sender
        /// is not an Image or has no Source. The photo error is shown only when the failing image
        /// is visible, so failures in thumbnails that are not on screen are only logged.
        /// </summary>
        private void OnImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            string path = "";
            if (sender is Image)
            {
                Image img = sender as Image;
                if (img.Source != null)
                {
                    path = (sender as Image).Source.ToString();
                }
                if (img.IsVisible)
                    ShowPhotoError(true);
            }

            LogFile.LogLine("MainWindow::OnImageFailed", "Source = " + path, e.ErrorException);
        }
        #endregion

        #region - Private Methods -
        /// <summary>
        /// Decides whether one item stays in the current view. The object parameter fits the
        /// Predicate&lt;object&gt; shape used by collection view filters. Objects that are not
        /// IFileItem are always accepted. For file items, three checks must all pass, in order: the
        /// size or length settings, the search text, and the group restriction.
        /// </summary>
        private bool FilterTracks(object sender)
        {
            bool accepted = true;
            IFileItem item = sender as IFileItem;

            if (item != null)
            {
                accepted = IsAcceptedByFilterSettings(item);

                if (accepted)
                {
                    accepted = IsAcceptedBySearchText(item);
                }

                if (accepted)
                {
                    // The group restriction applies only when a key is set and the type is not
                    // None. The Show methods that display groups set the key to null, so in those
                    // views only the first two checks apply.
                    if (!string.IsNullOrEmpty(_ShowGroupKey) && _ShowGroupType != GroupType.None)
                    {
                        switch (_ShowGroupType)
                        {
                            case GroupType.PhotoFolder:
                                // Folder keys are compared with FolderPath, ignoring case.
                                if (string.Compare(_ShowGroupKey, item.FolderPath, true) != 0)
                                    accepted = false;
                                break;
                            case GroupType.AudioArtist:
                            case GroupType.AudioAlbum:
                                // Artist and album groups share one branch. The key is compared,
                                // ignoring case, with both the album title and the album artist,
                                // and the item is rejected when either one differs.
                                if (string.Compare(_ShowGroupKey, item.MusicAlbumTitle, true) != 0 ||
                                    string.Compare(_ShowGroupKey, item.MusicAlbumArtist, true) != 0)
                                    accepted = false;
                                break;
                            case GroupType.PhotoYear:
                                // The year key is compared as text with the year of PhotoDateTaken
                                // turned into a string, which is also how the key reaches this
                                // code from a year group's name.
                                if (string.Compare(_ShowGroupKey, item.PhotoDateTaken.Year.ToString()) != 0)
                                    accepted = false;
                                break;
                        }
                    }
                }
            }

            return accepted;
        }

        /// <summary>
        /// Applies the user's minimum length or width setting for the current view state. Durations
        /// are compared in thousandths of a second. For example, HideMusicLength 30 gives 30 * 1000
        /// = 30000, so a 25000 track is hidden. HideVideoLength 5 gives 5 * 60 * 1000 = 300000. An
        /// item whose duration or width is 0 is accepted, because its size is not known.
        /// </summary>
        private bool IsAcceptedByFilterSettings(IFileItem item)
        {
            bool accepted = false;

            switch (_ViewState)
            {
                case ViewState.Music:
                    if (Settings.Default.HideMusicLessThan && item.Duration > 0)
                    {
                        //Hide music if length less than X seconds.
                        accepted = (item.Duration >= Settings.Default.HideMusicLength * 1000);
                    }
                    else
                        accepted = true;
                    break;
                case ViewState.Video:
                    if (Settings.Default.HideVideoLessThan && item.Duration > 0)
                    {
                        //Hide videos if length less than X minutes.
                        accepted = (item.Duration >= Settings.Default.HideVideoLength * 60 * 1000);
                    }
                    else
                        accepted = true;
                    break;
                case ViewState.Photo:
                    if (Settings.Default.HidePhotoLessThan && item.PixelWidth > 0)
                    {
                        //Hide photos if width less than X
                        accepted = (item.PixelWidth >= Settings.Default.HidePhotoWidth);
                    }
                    else
                        accepted = true;
                    break;
                default:
                    accepted = true;
                    break;
            }
            return accepted;
        }

        /// <summary>
        /// Matches the search box text as a substring, ignoring case and culture. For example,
        /// "love" matches a display name "Lovesong". Empty search text accepts every item, and view
        /// states other than music, photo and video accept every item.
        /// </summary>
        private bool IsAcceptedBySearchText(IFileItem item)
        {
            bool accepted = false;
            if (string.IsNullOrEmpty(_SearchText.Text))
            {
                accepted = true;
            }
            else
            {
                switch (_ViewState)
                {
                    case ViewState.Music:
                        // Music searches the display name, description, album artist and album
                        // title. Fields that are null or empty are skipped before IndexOf is
                        // called.
                        accepted = (item.ItemNameDisplay.IndexOf(_SearchText.Text, StringComparison.InvariantCultureIgnoreCase) != -1
                                    || (!string.IsNullOrEmpty(item.Description) && item.Description.IndexOf(_SearchText.Text, StringComparison.InvariantCultureIgnoreCase) != -1)
                                    || (!string.IsNullOrEmpty(item.MusicAlbumArtist) && item.MusicAlbumArtist.IndexOf(_SearchText.Text, StringComparison.InvariantCultureIgnoreCase) != -1)
                                    || (!string.IsNullOrEmpty(item.MusicAlbumTitle) && item.MusicAlbumTitle.IndexOf(_SearchText.Text, StringComparison.InvariantCultureIgnoreCase) != -1)
                                    );
                        break;
                    case ViewState.Photo:
                    case ViewState.Video:
                        // Photo and video search the display name and the text of the date taken.
                        // They also search the description, except when it is equal to the folder
                        // path, so a folder path used as a description does not make every photo
                        // in that folder match.
                        accepted = (
                                    item.ItemNameDisplay.IndexOf(_SearchText.Text, StringComparison.InvariantCultureIgnoreCase) != -1
                                        || (item.ItemNameDisplay != null && 
                                            item.ItemNameDisplay.IndexOf(_SearchText.Text, StringComparison.InvariantCultureIgnoreCase) != -1)
                                        || (item.PhotoDateTaken != null && item.PhotoDateTaken.ToString().IndexOf(_SearchText.Text, StringComparison.InvariantCultureIgnoreCase) != -1)
                                        || (item.Description != null && item.Description != item.FolderPath && item.Description.IndexOf(_SearchText.Text, StringComparison.InvariantCultureIgnoreCase) != -1)
                                     );
                        break;
                    default:
                        accepted = true;
                        break;
                }
            }
            return accepted;
        }

        /// <summary>
        /// In grouped views the 3D list's items are groups, so the title and description bind
        /// through each group's Name object to its Title and Description. The bindings are one way
        /// from the item under the mouse in _ItemsList3D.
        /// </summary>
        private void SetTextBindingForGroups()
        {
            Binding textBinding = new Binding("MouseOverItem.Name.Title");
            textBinding.ElementName = "_ItemsList3D";
            textBinding.Mode = BindingMode.OneWay;
            _TitleText3D.SetBinding(TextBlock.TextProperty, textBinding);

            Binding descriptionBinding = new Binding("MouseOverItem.Name.Description");
            descriptionBinding.ElementName = "_ItemsList3D";
            descriptionBinding.Mode = BindingMode.OneWay;
            _DescriptionText3D.SetBinding(TextBlock.TextProperty, descriptionBinding);
        }

        /// <summary>
        /// In flat views the hovered item is the file itself, so the title and description bind
        /// straight to its ItemNameDisplay and Description.
        /// </summary>
        private void SetTextBindingForItems()
        {
            Binding textBinding = new Binding("MouseOverItem.ItemNameDisplay");
            textBinding.ElementName = "_ItemsList3D";
            textBinding.Mode = BindingMode.OneWay;
            _TitleText3D.SetBinding(TextBlock.TextProperty, textBinding);

            Binding descriptionBinding = new Binding("MouseOverItem.Description");
            descriptionBinding.ElementName = "_ItemsList3D";
            descriptionBinding.Mode = BindingMode.OneWay;
            _DescriptionText3D.SetBinding(TextBlock.TextProperty, descriptionBinding);
        }

        /// <summary>
        /// Gives the view's Groups collection to the 3D list or the flat list, chosen by the cover
        /// flow toggle; a null view clears that list. The other list is left unchanged.
        /// </summary>
        private void SetListGroupSource(ListCollectionView listView)
        {
            if (listView != null)
            {
                if (_ShowCoverFlowBtn.IsChecked == true)
                {
                    _ItemsList3D.ItemsSource = listView.Groups;
                }
                else
                {
                    _FilesList.ItemsSource = listView.Groups;
                }
            }
            else
            {
                if (_ShowCoverFlowBtn.IsChecked == true)
                {
                    _ItemsList3D.ItemsSource = null;
                }
                else
                {
                    _FilesList.ItemsSource = null;
                }
            }
        }

        /// <summary>
        /// Shows photos grouped by FolderPath. The group key and type are cleared, so the filter
        /// shows every folder, and the back button is hidden because this is the top level.
        /// </summary>
        private void ShowPhotoFolders()
        {
            ShowContentLoading();

            LogFile.LogLine("ShowPhotoFolders", "Begin");
            _PhotoViewToggleArea.Visibility = Visibility.Visible;
            SetTextBindingForGroups();

            ListCollectionView listView = GetCurrentCollectionView();
            if (listView != null)
            {
                listView.GroupDescriptions.Clear();
                listView.GroupDescriptions.Add(new FileItemGroupDescription("FolderPath"));
            }

            _ItemsList3D.ItemTemplate = this.TryFindResource("FolderItem3DTemplate") as DataTemplate;
            _ItemsList3D.ItemContentType = Ixdalio.WPF.Windows.Controls.ItemContentType.ContentTemplate;

            _FilesList.ItemTemplate = this.TryFindResource("FolderItemTemplate") as DataTemplate;
            _FolderBackBtn.Visibility = Visibility.Hidden;

            // _DontRefreshFilter is true only while the search box is cleared. RefreshFilter then
            // runs once, after the group key and type hold their new values.
            _DontRefreshFilter = true;
            _SearchText.Clear();
            _DontRefreshFilter = false;
            _ShowGroupType = GroupType.None;
            _ShowGroupKey = null;
            RefreshFilter();

            // Groups are attached after the refresh, so the list starts from the filtered groups.
            SetListGroupSource(listView);

            LogFile.LogLine("ShowPhotoFolders", "End");
            HideContentLoading();
        }

        /// <summary>
        /// Groups photos by date taken. Items are sorted by date taken, newest first. The existing
        /// sort descriptions are cleared first, so the date sort is the only one applied.
        /// </summary>
        private void ShowPhotoFoldersByYear()
        {
            ShowContentLoading();
            LogFile.LogLine("ShowPhotoFoldersByYear", "Begin");
            _PhotoViewToggleArea.Visibility = Visibility.Visible;
            SetTextBindingForGroups();

            ListCollectionView listView = GetCurrentCollectionView();
            if (listView != null)
            {
                listView.GroupDescriptions.Clear();
                listView.GroupDescriptions.Add(new FileItemGroupDescription("PhotoDateTaken"));
                listView.SortDescriptions.Clear();
                listView.SortDescriptions.Add(new SortDescription("PhotoDateTaken", ListSortDirection.Descending));
            }
            _ItemsList3D.ItemTemplate = this.TryFindResource("FolderItem3DTemplate") as DataTemplate;
            _ItemsList3D.ItemContentType = Ixdalio.WPF.Windows.Controls.ItemContentType.ContentTemplate;

            _FilesList.ItemTemplate = this.TryFindResource("FolderItemTemplate") as DataTemplate;
            _FolderBackBtn.Visibility = Visibility.Hidden;

            _DontRefreshFilter = true;
            _SearchText.Clear();
            _DontRefreshFilter = false;
            _ShowGroupType = GroupType.None;
            _ShowGroupKey = null;
            RefreshFilter();

            SetListGroupSource(listView);

            LogFile.LogLine("ShowPhotoFoldersByYear", "End");
            HideContentLoading();
        }

        /// <summary>
        /// Shows the photos of one folder as a flat list. Grouping is removed, and the filter
        /// narrows the list through _ShowGroupKey and PhotoFolder. The list gets the view itself
        /// rather than its Groups, so RefreshFilter's regroup step leaves it alone. The back button
        /// becomes visible.
        /// </summary>
        private void ShowPhotosInFolder(string folder)
        {
            // The group-by toggles are hidden while one folder's photos are shown.
            _PhotoViewToggleArea.Visibility = Visibility.Hidden;
            ShowContentLoading();
            LogFile.LogLine("ShowPhotosInFolder", "Begin");
            SetTextBindingForItems();
            _FilesList.ItemTemplate = this.TryFindResource("ThumbnailDataTemplate") as DataTemplate;
            _ItemsList3D.ItemTemplate = this.TryFindResource("Thumbnail3DDataTemplate") as DataTemplate;

            ListCollectionView listView = GetCurrentCollectionView();
            if (listView != null)
            {
                listView.GroupDescriptions.Clear();
                listView.SortDescriptions.Clear();
                listView.SortDescriptions.Add(new SortDescription("PhotoDateTaken", ListSortDirection.Descending));
            }

            _FolderBackBtn.Visibility = Visibility.Visible;

            _DontRefreshFilter = true;
            _SearchText.Clear();
            _DontRefreshFilter = false;
            _ShowGroupKey = folder;
            _ShowGroupType = GroupType.PhotoFolder;
            RefreshFilter();

            if (_ShowCoverFlowBtn.IsChecked == true)
            {
                _ItemsList3D.ItemsSource = listView;
            }
            else
            {
                _FilesList.ItemsSource = listView;
            }

            LogFile.LogLine("ShowPhotosInFolder", "End");
            HideContentLoading();
        }

        /// <summary>
        /// Changes the cursor to the default waiting-state cursor, disables the MediaContent element, and displays
        /// the loading animation Storyboard.
        /// </summary>
        private void ShowContentLoading()
        {
            this.Cursor = Cursors.Wait;
            _MediaContent.IsEnabled = false;

            bool animationActive = false;
            Storyboard loadingAnimation = this.TryFindResource("LoadingStartedTimeline") as Storyboard;
            try
            {
                // Querying the state can throw, for example before the storyboard has begun on
                // this window. Any exception leaves animationActive false, so the animation is
                // begun.
                animationActive = loadingAnimation.GetCurrentState(this) == ClockState.Active;
            }
            catch { }

            if (!animationActive)
            {
                // The loading storyboard is begun only when it is not already active, so nested
                // loading calls do not restart it. It is begun as controllable, which lets
                // GetCurrentState and Remove act on it later.
                loadingAnimation.Begin(this, true);
            }
        }

        /// <summary>
        /// Turns off the waiting-state cursor, enables the MediaContent element, and removes the loading animation
        /// Storyboard.
        /// </summary>
        private void HideContentLoading()
        {
            this.Cursor = null;
            _MediaContent.IsEnabled = true;

            Storyboard loadingAnimation = this.TryFindResource("LoadingStartedTimeline") as Storyboard;
            // Remove stops the loading storyboard begun in ShowContentLoading and removes it from
            // this window.
            loadingAnimation.Remove(this);
        }

        /// <summary>
        /// Works like ShowPhotosInFolder, but the key is the year text and the type is PhotoYear,
        /// so FilterTracks keeps only photos taken in that year.
        /// </summary>
        private void ShowPhotosInYear(string year)
        {
            ShowContentLoading();
            LogFile.LogLine("ShowPhotosInYear", "Begin");
            _PhotoViewToggleArea.Visibility = Visibility.Hidden;
            SetTextBindingForItems();
            _FilesList.ItemTemplate = this.TryFindResource("ThumbnailDataTemplate") as DataTemplate;
            _ItemsList3D.ItemTemplate = this.TryFindResource("Thumbnail3DDataTemplate") as DataTemplate;

            ListCollectionView listView = GetCurrentCollectionView();
            if (listView != null)
            {
                listView.GroupDescriptions.Clear();
                listView.SortDescriptions.Clear();
                listView.SortDescriptions.Add(new SortDescription("PhotoDateTaken", ListSortDirection.Descending));
            }

            _FolderBackBtn.Visibility = Visibility.Visible;

            _DontRefreshFilter = true;
            _SearchText.Clear();
            _DontRefreshFilter = false;
            _ShowGroupKey = year;
            _ShowGroupType = GroupType.PhotoYear;
            RefreshFilter();

            if (_ShowCoverFlowBtn.IsChecked == true)
            {
                _ItemsList3D.ItemsSource = listView;
            }
            else
            {
                _FilesList.ItemsSource = listView;
            }

            LogFile.LogLine("ShowPhotosInYear", "End");
            HideContentLoading();
        }

        /// <summary>
        /// Resets the view to an ungrouped state with no group restriction. The bound list is
        /// detached first. Photos are sorted by date taken and other media by ModifiedDate, newest
        /// first. The group-by toggles are shown only for photos. This method does not reattach the
        /// list; ShowAllFiles does that afterwards.
        /// </summary>
        private void SetupViewForAllFiles()
        {
            if (_ShowCoverFlowBtn.IsChecked == true)
            {
                _ItemsList3D.ItemsSource = null;
            }
            else
            {
                _FilesList.ItemsSource = null;
            }

            ListCollectionView listView = GetCurrentCollectionView();
            if (listView != null)
            {
                listView.GroupDescriptions.Clear();
                listView.SortDescriptions.Clear();
                if (_ViewState == ViewState.Photo)
                {
                    listView.SortDescriptions.Add(new SortDescription("PhotoDateTaken", ListSortDirection.Descending));
                }
                else
                {
                    listView.SortDescriptions.Add(new SortDescription("ModifiedDate", ListSortDirection.Descending));
                }
            }

            if (_ViewState == ViewState.Photo)
            {
                _PhotoViewToggleArea.Visibility = Visibility.Visible;
            }
            else
            {
                _PhotoViewToggleArea.Visibility = Visibility.Hidden;
            }

            _FolderBackBtn.Visibility = Visibility.Hidden;

            _DontRefreshFilter = true;
            _SearchText.Clear();
            _DontRefreshFilter = false;
            _ShowGroupKey = null;
            _ShowGroupType = GroupType.None;
            RefreshFilter();
        }

        /// <summary>
        /// Shows every file as a flat list. It picks thumbnail templates for photo and video, lets
        /// SetupViewForAllFiles reset grouping, sorting and the filter, then binds the view to the
        /// active list. Other view states keep their current templates.
        /// </summary>
        private void ShowAllFiles()
        {
            ShowContentLoading();
            LogFile.LogLine("ShowAllFiles", "Begin");
            SetTextBindingForItems();

            if (_ViewState == ViewState.Photo)
            {
                _FilesList.ItemTemplate = this.TryFindResource("ThumbnailDataTemplate") as DataTemplate;
                _ItemsList3D.ItemTemplate = this.TryFindResource("Thumbnail3DDataTemplate") as DataTemplate;
            }
            else if (_ViewState == ViewState.Video)
            {
                _FilesList.ItemTemplate = this.TryFindResource("ThumbnailDataTemplate") as DataTemplate;
                // Video also switches the flat list to the thumbnail style; photo gets that style
                // in SetupViewsForPhoto.
                _FilesList.Style = this.TryFindResource("ThumbnailFilesListStyle") as Style;
            }

            SetupViewForAllFiles();

            ListCollectionView listView = GetCurrentCollectionView();
            if (_ShowCoverFlowBtn.IsChecked == true)
            {
                _ItemsList3D.ItemsSource = listView;
            }
            else
            {
                _FilesList.ItemsSource = listView;
            }

            LogFile.LogLine("ShowAllFiles", "End");
            HideContentLoading();
        }

        /// <summary>
        /// Groups music by album artist, using the same folder templates and steps as the photo
        /// folder view.
        /// </summary>
        private void ShowArtists()
        {
            ShowContentLoading();
            LogFile.LogLine("ShowArtists", "Begin");
            SetTextBindingForGroups();

            ListCollectionView listView = GetCurrentCollectionView();
            if (listView != null)
            {
                listView.GroupDescriptions.Clear();
                listView.GroupDescriptions.Add(new FileItemGroupDescription("MusicAlbumArtist"));
            }
            _ItemsList3D.ItemTemplate = this.TryFindResource("FolderItem3DTemplate") as DataTemplate;
            _ItemsList3D.ItemContentType = Ixdalio.WPF.Windows.Controls.ItemContentType.ContentTemplate;

            _FilesList.ItemTemplate = this.TryFindResource("FolderItemTemplate") as DataTemplate;
            _FolderBackBtn.Visibility = Visibility.Hidden;

            _DontRefreshFilter = true;
            _SearchText.Clear();
            _DontRefreshFilter = false;
            _ShowGroupKey = null;
            _ShowGroupType = GroupType.None;
            RefreshFilter();

            SetListGroupSource(listView);

            LogFile.LogLine("ShowArtists", "End");
            HideContentLoading();

        }

        /// <summary>
        /// Groups music by album title, following the same steps as ShowArtists.
        /// </summary>
        private void ShowAlbums()
        {
            ShowContentLoading();
            LogFile.LogLine("ShowAlbums", "Begin");
            SetTextBindingForGroups();

            ListCollectionView listView = GetCurrentCollectionView();
            if (listView != null)
            {
                listView.GroupDescriptions.Clear();
                listView.GroupDescriptions.Add(new FileItemGroupDescription("MusicAlbumTitle"));
            }
            _ItemsList3D.ItemTemplate = this.TryFindResource("FolderItem3DTemplate") as DataTemplate;
            _ItemsList3D.ItemContentType = Ixdalio.WPF.Windows.Controls.ItemContentType.ContentTemplate;

            _FilesList.ItemTemplate = this.TryFindResource("FolderItemTemplate") as DataTemplate;
            _FolderBackBtn.Visibility = Visibility.Hidden;

            _DontRefreshFilter = true;
            _SearchText.Clear();
            _DontRefreshFilter = false;
            _ShowGroupKey = null;
            _ShowGroupType = GroupType.None;
            RefreshFilter();

            SetListGroupSource(listView);

            LogFile.LogLine("ShowAlbums", "End");
            HideContentLoading();
        }

        /// <summary>
        /// Refreshes the current view, so every item goes through FilterTracks again. When the
        /// active list is bound to the view's Groups, which is a
        /// ReadOnlyObservableCollection&lt;object&gt;, that list is set to null and then back to
        /// Groups. Setting the same reference again would not count as a change, so the null step
        /// makes the list rebuild its groups.
        /// </summary>
        private void RefreshFilter()
        {
            LogFile.LogLine("RefreshFilter", "Begin");
            ListCollectionView listView = GetCurrentCollectionView();
            if (listView != null)
            {
                listView.Refresh();

                if (_ShowCoverFlowBtn.IsChecked == true)
                {
                    if (_ItemsList3D.ItemsSource is System.Collections.ObjectModel.ReadOnlyObservableCollection<Object>)
                    {
                        _ItemsList3D.ItemsSource = null;
                        _ItemsList3D.ItemsSource = listView.Groups;
                    }
                }
                else
                {
                    if (_FilesList.ItemsSource is System.Collections.ObjectModel.ReadOnlyObservableCollection<Object>)
                    {
                        _FilesList.ItemsSource = null;
                        _FilesList.ItemsSource = listView.Groups;
                    }
                }
            }

            LogFile.LogLine("RefreshFilter", "End");
        }

        /// <summary>
        /// Sets up the 3D list for video and shows all files. Item count, reflection and click
        /// animation come from the Orb settings in _Tweaks for the Orb sub view, and from the Video
        /// settings for all other sub views. The layout is one curved row. For the Orb sub view,
        /// the stored video query result is handled after the list is filled.
        /// </summary>
        private void SetupViewsForVideo()
        {
            if (_SubViewState == SubViewState.Local)
            {
                _ItemsList3D.ViewSize = _Tweaks.Video3DItemCount;
                _ItemsList3D.IsReflectingModels = _Tweaks.Video3DReflection;
                _ItemsList3D.AnimateItemClick = _Tweaks.Video3DAnimateItemClick;
            }
            else if (_SubViewState == SubViewState.RecordedTV)
            {
                _ItemsList3D.ViewSize = _Tweaks.Video3DItemCount;
                _ItemsList3D.IsReflectingModels = _Tweaks.Video3DReflection;
                _ItemsList3D.AnimateItemClick = _Tweaks.Video3DAnimateItemClick;
            }
            else
            {
                _ItemsList3D.ViewSize = _Tweaks.OrbVideo3DItemCount;
                _ItemsList3D.IsReflectingModels = _Tweaks.OrbVideo3DReflection;
                _ItemsList3D.AnimateItemClick = _Tweaks.OrbVideo3DAnimateItemClick;
            }
            _ItemsList3D.AfterLoadSelectedIndex = 1;
            _ItemsList3D.AddMoreItemsCount = 2;
            _ItemsList3D.Radius = 1.8;
            _ItemsList3D.AngleOffset = 39;
            _ItemsList3D.StartFadingItemsCount = 3;
            _ItemsList3D.RowCount = 1;
            _ItemsList3D.ItemsMesh = this.TryFindResource("CurvedMesh") as System.Windows.Media.Media3D.MeshGeometry3D;
            _ItemsList3D.ItemTemplate = this.TryFindResource("VideoPreviewItem3DTemplate") as DataTemplate;
            _ItemsList3D.ItemContentType = ItemContentType.ContentTemplate;

            // One large scroll step moves three items.
            _3DListScroller.LargeChange = 3;

            Storyboard showCoverFlowTimeline = this.TryFindResource("ShowVideoCoverFlowTimeline") as Storyboard;
            showCoverFlowTimeline.Begin(_ItemsList3D);

            ShowAllFiles();

            if (_SubViewState == SubViewState.Orb)
            {
                HandleOrbQueryResult(_OrbVideoQueryResult);
            }
        }

        /// <summary>
        /// Sets up both lists for photos and restores the last photo view. The 3D list shows 3 flat
        /// rows with a view size of 27, and the item selected after loading is RowCount * 3 = 9.
        /// The Local, Orb and Removable sub views restore the view from the group toggles and
        /// _ShowGroupKey, so a folder or year still set reopens that group. Any other sub view is
        /// left with an empty 3D list.
        /// </summary>
        private void SetupViewsForPhoto()
        {
            _FilesList.Style = this.TryFindResource("ThumbnailFilesListStyle") as Style;
            _FilesList.ItemTemplate = this.TryFindResource("ThumbnailDataTemplate") as DataTemplate;

            _ItemsList3D.ViewSize = 9 * 3;
            _ItemsList3D.AddMoreItemsCount = 4;
            _ItemsList3D.Radius = 8;
            _ItemsList3D.AngleOffset = 11;
            _ItemsList3D.StartFadingItemsCount = 0;
            _ItemsList3D.RowCount = 3;
            _ItemsList3D.ItemsMesh = this.TryFindResource("FlatMesh") as System.Windows.Media.Media3D.MeshGeometry3D;
            _ItemsList3D.AfterLoadSelectedIndex = _ItemsList3D.RowCount * 3;
            _ItemsList3D.IsReflectingModels = _Tweaks.Photo3DReflection;
            _ItemsList3D.ItemTemplate = this.TryFindResource("Thumbnail3DDataTemplate") as DataTemplate;
            _ItemsList3D.ItemContentType = ItemContentType.ContentTemplate;
            // Detaches the 3D list before the Show methods below attach a new source.
            _ItemsList3D.ItemsSource = null;

            // One large scroll step moves 15 items, which is 5 columns of 3 rows.
            _3DListScroller.LargeChange = 15;

            Storyboard showCoverFlowTimeline = this.TryFindResource("ShowPhotoCoverFlowTimeline") as Storyboard;
            showCoverFlowTimeline.Begin(_ItemsList3D);

            if (_SubViewState == SubViewState.Local || _SubViewState == SubViewState.Orb || _SubViewState == SubViewState.Removable)
            {
                if (_GroupByDirectoryBtn.IsChecked == true)
                {
                    if (string.IsNullOrEmpty(_ShowGroupKey))
                    {
                        ShowPhotoFolders();
                    }
                    else
                    {
                        ShowPhotosInFolder(_ShowGroupKey);
                    }
                }
                else if (_GroupByDateBtn.IsChecked == true)
                {
                    if (string.IsNullOrEmpty(_ShowGroupKey))
                    {
                        ShowPhotoFoldersByYear();
                    }
                    else
                    {
                        ShowPhotosInYear(_ShowGroupKey);
                    }
                }
                else
                {
                    ShowAllFiles();
                }
            }

            // For the Orb sub view, the stored photo query result is handled after the view has
            // been set up.
            if (_SubViewState == SubViewState.Orb)
            {
                HandleOrbQueryResult(_OrbPhotoQueryResult);
            }
        }
        #endregion

        #region Private Types
        /// <summary>
        /// Tells FilterTracks which item field _ShowGroupKey is compared with. None turns off the
        /// group restriction.
        /// </summary>
        private enum GroupType
        {
            None,
            Video,
            PhotoFolder,
            PhotoYear,
            AudioArtist,
            AudioAlbum,
        }
        #endregion
    }
}

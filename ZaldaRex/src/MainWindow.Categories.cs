/*
 * Handles the main window's media browsing: opening files from a file dialog, switching categories
 * and subcategories, stepping through photos, and turning clicks in lists into group or file
 * selections. The browse handler sets a start folder and extension filter from the current view
 * and sorts the chosen files into one media kind with DetermineViewAndFiles. It then either plays
 * music in the track listing or shows the photo or video set. Category handlers call SetViewState
 * to turn the selected keys into _ViewState and _SubViewState, adjust the subcategory collection,
 * refresh content and call ConfigurePlayerState. Storyboard resources switch between category
 * content, web viewer and home viewer, and both item lists lose their ItemsSource whenever content
 * is hidden.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Ixdalio.WPF.Windows;
using Ixdalio.WPF.Windows.MSSearchDB;
using Ixdalio.WPF.Windows.Controls;
using Ixdalio.WPF.Windows.PluginSupport;
using Ixdalio.WPF.Win32;

namespace ZaldaRex
{
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Lets the user pick files, reduces them to a single media kind and loads them as a
    /// user-opened set. For views other than photo, music and video, the dialog gets no start
    /// folder or filter.
    /// </summary>
    private void _BrowseForMediaBtn_Click(object sender, RoutedEventArgs e)
    {
      CenteredOpenSaveFileDialog ofd = new global::Ixdalio.WPF.Win32.CenteredOpenSaveFileDialog();
      // Multiselect lets several paths come back in ofd.FilePaths, and both flags make the dialog
      // reject names that do not exist.
      ofd.Flags = OpenSaveFileFlags.OFN_EXPLORER | OpenSaveFileFlags.OFN_FILEMUSTEXIST | OpenSaveFileFlags.OFN_PATHMUSTEXIST | OpenSaveFileFlags.OFN_ALLOWMULTISELECT;

      switch (_ViewState)
      {
        case ViewState.Photo:
          ofd.StartingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
          // The format resource receives two arguments: the comma-separated display list and the
          // semicolon-separated pattern list, both built from the same configured extensions.
          ofd.Filter = String.Format((String)TryFindResource("StrPictureFiles"),
            GetOpenFileDialogFilterString(Properties.Settings.Default.PhotoFileExts, true),
            GetOpenFileDialogFilterString(Properties.Settings.Default.PhotoFileExts, false));
          break;
        case ViewState.Music:
          ofd.StartingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
          ofd.Filter = String.Format((String)TryFindResource("StrMusicFiles"),
            GetOpenFileDialogFilterString(Properties.Settings.Default.MusicFileExts, true),
            GetOpenFileDialogFilterString(Properties.Settings.Default.MusicFileExts, false));
          break;
        case ViewState.Video:
          // The video folder is read through the shell into a 512-character buffer. If that leaves
          // the path empty, the Personal folder is used instead.
          StringBuilder psz = new StringBuilder(512);
          Win32Methods.SHGetSpecialFolderPath(IntPtr.Zero, psz, CSIDL_Flags.CSIDL_MYVIDEO, true);
          ofd.StartingDirectory = psz.ToString();

          if (string.IsNullOrEmpty(ofd.StartingDirectory))
          {
            ofd.StartingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
          }
          ofd.Filter = String.Format((String)TryFindResource("StrVideoFiles"),
            GetOpenFileDialogFilterString(Properties.Settings.Default.VideoFileExts, true),
            GetOpenFileDialogFilterString(Properties.Settings.Default.VideoFileExts, false));
          break;
      }
      if (ofd.ShowOpenDialog(this))
      {
        // Processes queued window messages before the loading work below starts.
        System.Windows.Forms.Application.DoEvents();
        ViewState openedViewState;
        string[] passThroughFiles;
        // Only files of the same kind as the first recognized file are kept. None means no path
        // matched any configured extension list.
        DetermineViewAndFiles(ofd.FilePaths, out openedViewState, out passThroughFiles);
        if (openedViewState == ViewState.None)
        {
          MessageBox.Show(this, (String)TryFindResource("StrFileNotSupported"),
              Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        else
        {
          FindKind fk = default(FindKind);
          BitmapSource SearchIcon = null;
          // When the opened kind differs from the current view, selecting the matching category
          // runs _CategoriesList_SelectionChanged before the files are loaded. Music gets no
          // search icon, while photo and video get packaged icons.
          switch (openedViewState)
          {
            case ViewState.Music:
              fk = FindKind.Audio;
              if (openedViewState != _ViewState)
              {
                _CategoriesList.SelectedItem = ((Categories)_CategoriesList.Items.SourceCollection).FindByKey("music");
              }
              SearchIcon = null;
              break;
            case ViewState.Photo:
              fk = FindKind.Photo;
              if (openedViewState != _ViewState)
              {
                _CategoriesList.SelectedItem = ((Categories)_CategoriesList.Items.SourceCollection).FindByKey("photo");
              }
              SearchIcon = new BitmapImage(new Uri("pack://application:,,,/Resources/PhotoFileIcon.png"));
              break;
            case ViewState.Video:
              fk = FindKind.Video;
              if (openedViewState != _ViewState)
              {
                _CategoriesList.SelectedItem = ((Categories)_CategoriesList.Items.SourceCollection).FindByKey("video");
              }
              SearchIcon = new BitmapImage(new Uri("pack://application:,,,/Resources/VideoFileIcon.png"));
              break;
          }

          // One options object is shared by every FileItem built for this set.
          QueryOptions co = new QueryOptions(fk, SearchIcon, 150, QueryFlags.UseNativeThumbnails, null);

          // The previous user-opened set is always discarded first. The view is rebuilt only when
          // at least one item was added.
          _UserOpenedItems.Clear();
          _UserOpenedItemsView = null;
          // passThroughFiles is set here, because any state other than None means at least one
          // path was collected.
          foreach (string fp in passThroughFiles)
          {
            _UserOpenedItems.Add(new FileItem(fp, co));
          }
          if (_UserOpenedItems.Count > 0)
          {
            _UserOpenedItemsView = new ListCollectionView(_UserOpenedItems);
            // Audio opens the track listing with an empty GroupData and the unknown-music icon,
            // starts playback and clears the category list. Photo and video switch to the
            // all-files view and open the first file.
            if (fk == FindKind.Audio)
            {
              _TrackListing.DataContext = new TrackListingData(new GroupData(null, null, null, DefaultIcon.UnknownMusic), _UserOpenedItems);
              Storyboard sb = TryFindResource("ShowTrackListingTimeline") as Storyboard;
              sb.Begin(this);
              _TrackListing.Play(true);
              ClearCategoryListContent();
            }
            else
            {
              SetupViewForAllFiles();
              FileSelected(_UserOpenedItems[0]);
            }
          }
          else
          {
            _UserOpenedItemsView = null;
          }
        }
      }
    }

    /// <summary>
    /// Joins extensions into a filter list, with no separator after the last entry. For
    /// {"jpg","png","gif"}, display gives "*.jpg ,*.png ,*.gif" and pattern gives
    /// "*.jpg;*.png;*.gif". A single entry gives "*.jpg" either way, and an empty array gives an
    /// empty string.
    /// </summary>
    private string GetOpenFileDialogFilterString(string[] fileExts, bool forDisplay)
    {
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < fileExts.Length; i++)
      {
        if ((i + 1) < fileExts.Length)
        {
          if (forDisplay)
          {
            sb.AppendFormat("*.{0} ,", fileExts[i]);
          }
          else
          {
            sb.AppendFormat("*.{0};", fileExts[i]);
          }
        }
        else
        {
          sb.AppendFormat("*.{0}", fileExts[i]);
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// The first file whose extension matches a list fixes the state, and later files count only if
    /// they are of that same kind. Other files are skipped without notice. Lists are checked as
    /// photo, then video, then music, so an extension in two lists counts as the earlier kind. For
    /// example, [a.mp3, b.jpg, c.mp3] gives Music with {a.mp3, c.mp3}. If nothing matches,
    /// filePaths stays null.
    /// </summary>
    private void DetermineViewAndFiles(List<String> openFileDialogPaths, out ViewState state, out string[] filePaths)
    {
      filePaths = null;
      state = ViewState.None;

      List<String> foundPaths = new List<string>();

      foreach (string fname in openFileDialogPaths)
      {
        if (IsFileIncluded(Path.GetExtension(fname), Properties.Settings.Default.PhotoFileExts))
        {
          if (state == ViewState.None)
          {
            foundPaths.Add(fname);
            state = ViewState.Photo;
          }
          else if (state == ViewState.Photo)
          {
            foundPaths.Add(fname);
          }
        }
        else if (IsFileIncluded(Path.GetExtension(fname), Properties.Settings.Default.VideoFileExts))
        {
          if (state == ViewState.None)
          {
            foundPaths.Add(fname);
            state = ViewState.Video;
          }
          else if (state == ViewState.Video)
          {
            foundPaths.Add(fname);
          }
        }
        else if (IsFileIncluded(Path.GetExtension(fname), Properties.Settings.Default.MusicFileExts))
        {
          if (state == ViewState.None)
          {
            foundPaths.Add(fname);
            state = ViewState.Music;
          }
          else if (state == ViewState.Music)
          {
            foundPaths.Add(fname);
          }
        }
      }
      if(foundPaths.Count > 0)
      {
        filePaths = new String[foundPaths.Count];
        foundPaths.CopyTo(filePaths);
      }
    }

    /// <summary>
    /// One leading dot is stripped, so ".JPG" matches a list entry "jpg" under the current-culture
    /// case-insensitive comparison. A path with no extension matches only an empty list entry.
    /// </summary>
    private Boolean IsFileIncluded(String ext, String[] exts)
    {
      Boolean ret = false;
      if (!string.IsNullOrEmpty(ext) && ext[0] == '.')
      {
        ext = ext.Remove(0, 1);
      }
      foreach (String test in exts)
      {
        if (ext.Equals(test, StringComparison.CurrentCultureIgnoreCase))
        {
          ret = true;
          break;
        }
      }
      return ret;
    }

    private void _PhotoViewerBackBtn_Click(object sender, RoutedEventArgs e)
    {
      MusicOrPhotoGoBack();
    }

    void _HideFullScreenTimer_Tick(object sender, EventArgs e)
    {
      // The timer is one-shot, so it disables itself on every tick. Controls are hidden, and the
      // cursor with them, only if they are showing and the window is in full screen (the
      // fullscreen toggle is checked).
      _HideFullScreenTimer.IsEnabled = false;
      if (_ShowingFullScreenControls && _SwitchFullscreenBtn.IsChecked == true)
      {
        Storyboard sb = TryFindResource("HideFullScreenControlsTimeline") as Storyboard;
        sb.Begin(this, true);
        _ShowingFullScreenControls = false;
        this.Cursor = Cursors.None;
      }
    }

    /// <summary>
    /// Exactly one of the error text and the image content is visible after each call.
    /// </summary>
    void ShowPhotoError(Boolean show)
    {
      if (show)
      {
        _ImageLoadErrorText.Visibility = Visibility.Visible;
        _ImageContentCtrl.Visibility = Visibility.Collapsed;
      }
      else
      {
        _ImageLoadErrorText.Visibility = Visibility.Collapsed;
        _ImageContentCtrl.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// The error text is cleared first. After the move, the buttons follow the position: previous
    /// is enabled above 0 and next is enabled below Count-1. With Count 5, moving from 1 to 0
    /// disables previous and enables next. Any exception is logged and shows the error text.
    /// </summary>
    private void _PreviousPhotoBtn_Click(object sender, RoutedEventArgs e)
    {
      ShowPhotoError(false);
      try
      {
        ListCollectionView cv = GetCurrentCollectionView();
        cv.MoveCurrentToPrevious();
        _PreviousPhotoBtn.IsEnabled = cv.CurrentPosition > 0;
        _NextPhotoBtn.IsEnabled = cv.CurrentPosition < cv.Count - 1;
      }
      catch (Exception chk)
      {
        LogFile.LogLine("MainWindow::_PreviousPhotoBtn_Click", "threw an exception", chk);
        ShowPhotoError(true);
      }
    }

    /// <summary>
    /// Mirrors the previous-photo handler. With Count 5, moving from 3 to 4 disables next.
    /// </summary>
    private void _NextPhotoBtn_Click(object sender, RoutedEventArgs e)
    {
      ShowPhotoError(false);
      try
      {
        ListCollectionView cv = GetCurrentCollectionView();
        cv.MoveCurrentToNext();
        _NextPhotoBtn.IsEnabled = cv.CurrentPosition < cv.Count - 1;
        _PreviousPhotoBtn.IsEnabled = cv.CurrentPosition > 0;
      }
      catch (Exception chk)
      {
        LogFile.LogLine("MainWindow::_NextPhotoBtn_Click", "threw an exception", chk);
        ShowPhotoError(true);
      }
    }

    /// <summary>
    /// Returns to the grouping level chosen by the toggles. Directory wins over date, and with
    /// neither checked all files are shown.
    /// </summary>
    private void _FolderBackBtn_Click(object sender, RoutedEventArgs e)
    {
      if (_GroupByDirectoryBtn.IsChecked == true)
      {
        ShowPhotoFolders();
      }
      else if (_GroupByDateBtn.IsChecked == true)
      {
        ShowPhotoFoldersByYear();
      }
      else
      {
        ShowAllFiles();
      }
    }


    /// <summary>
    /// The group key and type are reset so the new subcategory shows its top level. SetViewState
    /// must run before UpdateCategoryContent and ConfigurePlayerState, because both read _ViewState
    /// and _SubViewState.
    /// </summary>
    private void _SubCategoriesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      LogFile.LogLine("_SubCategoriesList_SelectionChanged", "Begin");
      SetViewState();
      LogFile.LogLine("_SubCategoriesList_SelectionChanged", "Sub Category = " + _SubViewState.ToString());
      _ShowGroupKey = null;
      _ShowGroupType = GroupType.None;
      UpdateCategoryContent();
      ConfigurePlayerState();
      LogFile.LogLine("_SubCategoriesList_SelectionChanged", "End");
    }

    private void _SwitchFullscreenBtn_Unchecked(object sender, RoutedEventArgs e)
    {
      this.PlayerState = global::ZaldaRex.PlayerState.LargeVideo;
    }

    private void _SwitchFullscreenBtn_Checked(object sender, RoutedEventArgs e)
    {
      this.PlayerState = global::ZaldaRex.PlayerState.FullScreenVideo;
    }

    /// <summary>
    /// The show storyboard is removed only while content is visible, which returns its animated
    /// properties to their unanimated values. Both item lists are then detached.
    /// </summary>
    void ClearCategoryListContent()
    {
      LogFile.LogLine("ClearCategoryListContent Begin");
      if (_CategoryContent.IsVisible)
      {
        Storyboard sb = TryFindResource("ShowCategoryContentTimeline") as Storyboard;
        sb.Remove(this);
      }
      _FilesList.ItemsSource = null;
      _ItemsList3D.ItemsSource = null;
      LogFile.LogLine("ClearCategoryListContent End");
    }

    /// <summary>
    /// A null selection only clears content. Web and home get their own viewers, and other
    /// categories rebuild the subcategory list before refreshing content.
    /// </summary>
    private void _CategoriesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      LogFile.LogLine("_CategoriesList_SelectionChanged", "Begin");
      Category selCat = _CategoriesList.SelectedItem as Category;
      if (selCat == null)
      {
        ClearCategoryListContent();
        LogFile.LogLine("_CategoriesList_SelectionChanged", "End");
        return;
      }
      LogFile.LogLine("_CategoriesList_SelectionChanged", "Category = " + selCat.Key);
      LogFile.LogLine("_CategoriesList_SelectionChanged", "Setup View");
      SetViewState();
      LogFile.LogLine("_CategoriesList_SelectionChanged", "Finished Setup View");
      bool isWeb = selCat.Key.ToLower() == "web";
      Boolean isHome = selCat.Key.ToLower() == "home";

      // Lists are detached before ShowCategoryContent, so items of the previous category are not
      // bound while the content animates in.
      if (!isWeb && !_CategoryContent.IsVisible && !isHome)
      {
        _FilesList.ItemsSource = null;
        _ItemsList3D.ItemsSource = null;
        ShowCategoryContent();
      }

      if (isWeb)
      {
        ClearCategoryListContent();
        ShowWebViewer();
      }
      else if (isHome)
      {
        ClearCategoryListContent();
        ShowHomeViewer();
      }
      else
      {
        // The condition reduces to this: outside the TV view, a present TVToGo entry is removed.
        // If index 2 was selected, index 0 is selected and the handler returns early. That
        // selection change raises _SubCategoriesList_SelectionChanged, which updates content and
        // player state.
        if (!(_ViewState == ViewState.TV && !_SubCategories.Contains(_TVToGoCategory)))
        {
          if (_ViewState != ViewState.TV)
          {
            if (_SubCategories.Contains(_TVToGoCategory))
            {
              Boolean reselect = false;
              if (_SubCategoriesList.SelectedIndex == 2)
                reselect = true;

              _SubCategories.Remove(_TVToGoCategory);
              if (reselect)
              {
                _SubCategoriesList.SelectedIndex = 0;
                SetFocusAfterCategoryChange();
                return;
              }
            }
          }
        }
        // The removable-media entry exists only in the photo view. Removing it elsewhere follows
        // the same index-2 reselect rule as above.
        if (_ViewState == ViewState.Photo && !_SubCategories.Contains(_RemovableMedia))
          _SubCategories.Add(_RemovableMedia);
        else if (_ViewState != ViewState.Photo)
        {
          if (_SubCategories.Contains(_RemovableMedia))
          {
            Boolean reselect = false;
            if (_SubCategoriesList.SelectedIndex == 2)
              reselect = true;

            _SubCategories.Remove(_RemovableMedia);
            if (reselect)
            {
              _SubCategoriesList.SelectedIndex = 0;
              SetFocusAfterCategoryChange();
              return;
            }
          }
        }
        // The recorded TV entry exists only in the video view. With DisableOrb set, the
        // subcategory list is hidden outside video and shown in video.
        if (_ViewState != ViewState.Video)
        {
          if (Properties.Settings.Default.DisableOrb)
          {
            _SubCategoriesList.Visibility = Visibility.Collapsed;
          }

          if (_SubCategories.Contains(_RecordedTVCategory))
          {
            Boolean reselect = false;
            // If recorded TV is the active subcategory, index 0 is selected before the entry is
            // removed, and the handler then ends early.
            if (_SubViewState == SubViewState.RecordedTV)
            {
              _SubCategoriesList.SelectedIndex = 0;
              SetFocusAfterCategoryChange();
              reselect = true;
            }

            _SubCategories.Remove(_RecordedTVCategory);
            if (reselect)
            {
              LogFile.LogLine("_CategoriesList_SelectionChanged", "End");
              return;
            }
          }
        }
        else
        {
          if (Properties.Settings.Default.DisableOrb)
          {
            _SubCategoriesList.Visibility = Visibility.Visible;
            if (!_SubCategories.Contains(_RecordedTVCategory))
            {
              // With DisableOrb, the entry at index 1 is dropped and recorded TV goes first. For
              // example, a two-entry list becomes recorded TV followed by the old first entry.
              if (_SubCategories.Count > 1)
                _SubCategories.RemoveAt(1);

              _SubCategories.Insert(0, _RecordedTVCategory);
            }
          }
          else
          {
            if (!_SubCategories.Contains(_RecordedTVCategory))
            {
              _SubCategories.Insert(1, _RecordedTVCategory);
            }
          }
        }

        UpdateCategoryContent();
      }

      // Runs for web and home as well, so large players are shrunk when leaving media views.
      ConfigurePlayerState();

      SetFocusAfterCategoryChange();
      LogFile.LogLine("_CategoriesList_SelectionChanged", "End");
    }

    /// <summary>
    /// Starts the content storyboard, removes the web and home storyboards, and collapses their
    /// elements so only category content remains.
    /// </summary>
    void ShowCategoryContent()
    {
      Storyboard sb = TryFindResource("ShowCategoryContentTimeline") as Storyboard;
      sb.Begin(this, true);
      sb = TryFindResource("ShowWebViewerTimeline") as Storyboard;
      sb.Remove(this);
      sb = TryFindResource("ShowHomeViewerTimeline") as Storyboard;
      sb.Remove(this);
      _WebViewer.Visibility = Visibility.Collapsed;
      _WebBrowser.Visibility = Visibility.Collapsed;
      _HomeViewer.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// In TV, a local subcategory or a logged-in Orb starts TV in the large TV/DVD state. TVToGo
    /// clears the player state. Any other TV subcategory disables TV, and a logged-out Orb also
    /// clears the player state. Outside TV, large players are demoted to their small counterparts.
    /// </summary>
    void ConfigurePlayerState()
    {
      if (_ViewState == ViewState.TV)
      {
        if (_SubViewState == SubViewState.Local || (_SubViewState == SubViewState.Orb && _Orb.IsLoggedIn))
        {
          _TVArea.IsLocal = _SubViewState == SubViewState.Local;
          _TVArea.EnableTV = true;
          _TVArea.ViewMode = ViewMode.NormalTV;
          _Orb.StartTV();
          this.PlayerState = global::ZaldaRex.PlayerState.LargeTVDVD;
        }
        else if (_SubViewState == SubViewState.TVToGo)
        {
          this.PlayerState = PlayerState.None;
        }
        else
        {
          if (_SubViewState == SubViewState.Orb && !_Orb.IsLoggedIn)
          {
            this.PlayerState = PlayerState.None;
          }
          _TVArea.EnableTV = false;
        }
      }
      else
      {
        if (this.PlayerState == global::ZaldaRex.PlayerState.LargeTVDVD)
        {
          this.PlayerState = global::ZaldaRex.PlayerState.SmallTVDVD;
        }
        if (this.PlayerState == global::ZaldaRex.PlayerState.LargeVideo)
        {
          this.PlayerState = global::ZaldaRex.PlayerState.SmallVideo;
        }
      }
    }

    /// <summary>
    /// Sets _ViewState to Web directly with no subcategory, since SetViewState is not involved
    /// here.
    /// </summary>
    void ShowWebViewer()
    {
      Storyboard sb = TryFindResource("ShowCategoryContentTimeline") as Storyboard;
      sb.Remove(this);
      sb = TryFindResource("ShowWebViewerTimeline") as Storyboard;
      sb.Begin(this, true);
      _FilesList.ItemsSource = null;
      _ItemsList3D.ItemsSource = null;
      _ViewState = ViewState.Web;
      _SubViewState = SubViewState.None;
      _WebBrowser.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Sets _ViewState to Home directly, detaches the lists and hides the TVToGo browser.
    /// </summary>
    void ShowHomeViewer()
    {
      Storyboard sb = TryFindResource("ShowCategoryContentTimeline") as Storyboard;
      sb.Remove(this);
      sb = TryFindResource("ShowHomeViewerTimeline") as Storyboard;
      sb.Begin(this, true);
      _FilesList.ItemsSource = null;
      _ItemsList3D.ItemsSource = null;
      _ViewState = ViewState.Home;
      _SubViewState = SubViewState.None;
      _TVToGoBrowser.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Only photo, video and music move focus to the search box. Other views leave focus unchanged.
    /// </summary>
    void SetFocusAfterCategoryChange()
    {
      switch (_ViewState)
      {
        case ViewState.Photo:
        case ViewState.Video:
        case ViewState.Music:
          _SearchText.Focus();
          break;
      }
    }

    /// <summary>
    /// No selection is ignored. Groups go to GroupSelected, and anything else is passed to
    /// FileSelected as an IFileItem.
    /// </summary>
    private void _ItemsList3D_ItemClicked(object sender, RoutedEventArgs e)
    {
      if (_ItemsList3D.SelectedIndex < 0) return;
      if (_ItemsList3D.SelectedItem is System.Windows.Data.CollectionViewGroup)
        GroupSelected(_ItemsList3D.SelectedItem as System.Windows.Data.CollectionViewGroup);
      else
        FileSelected(_ItemsList3D.SelectedItem as IFileItem);
    }

    private void _FilesList_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      object item = GetClickedItem(_FilesList, e.OriginalSource as DependencyObject);
      if (item != null)
      {
        if (item is System.Windows.Data.CollectionViewGroup)
          GroupSelected(item as System.Windows.Data.CollectionViewGroup);
        else
          FileSelected(item as IFileItem);
      }
    }

    /// <summary>
    /// Maps the clicked element to its item container and then to the data item. The result is null
    /// if either argument is null or the click fell outside any container.
    /// </summary>
    private object GetClickedItem(ItemsControl itemsCtrl, DependencyObject item)
    {
      object ret = null;
      DependencyObject container = null;
      if ((itemsCtrl != null) && (item != null))
      {
        container = ItemsControl.ContainerFromElement(itemsCtrl, item);
      }
      if ((container != null) && (container != DependencyProperty.UnsetValue))
      {
        ret = itemsCtrl.ItemContainerGenerator.ItemFromContainer(container);
      }
      return ret;
    }

    /// <summary>
    /// A task marked for detection that is not installed opens its redirect URL in the web tab,
    /// shrinking a large player first. Otherwise the task is launched.
    /// </summary>
    private void _MediaWebsites_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      object item = GetClickedItem(_MediaWebsites, e.OriginalSource as DependencyObject);
      if (item != null)
      {
        LaunchTask t = item as LaunchTask;
        if (!t.IsInstalled && t.NeedDetectInstalled)
        {
          if (IsPlayingLarge())
          {
            this.PlayerState = global::ZaldaRex.PlayerState.SmallVideo;
          }
          _WebBrowser.CurrentUrl = Properties.Settings.Default.GetRedirectURL(t.Key);
          // Selecting the web category runs _CategoriesList_SelectionChanged, which shows the web
          // viewer.
          _CategoriesList.SelectedIndex = (int)MainTab.Web;
          _WebBrowser.Focus();
        }
        else
        {
          // For this key with no command, the command is MCETunes.exe in the folder of the path
          // registered as the InprocServer32 default value under the CLSID key.
          if (t.Key.ToLower() == "fusiontunes" && string.IsNullOrEmpty(t.Command))
          {
            string exe = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_CLASSES_ROOT\CLSID\{7FB88EF3-687F-4734-A286-C7AE5B5F573C}\InprocServer32", "", null);
            string dir = Path.GetDirectoryName(exe);
            t.Command = Path.Combine(dir, "MCETunes.exe");
          }

          t.Launch();
        }
      }
    }

    /// <summary>
    /// Nothing changes unless both lists have a selection. Keys are compared lower-cased, and
    /// unknown keys map to None.
    /// </summary>
    void SetViewState()
    {
      Category cCat = _CategoriesList.SelectedItem as Category;
      Category sCat = _SubCategoriesList.SelectedItem as Category;
      if (cCat != null && sCat != null)
      {
        switch (cCat.Key.ToLower())
        {
          case "photo":
            _ViewState = ViewState.Photo;
            break;
          case "video":
            _ViewState = ViewState.Video;
            break;
          case "web":
            _ViewState = ViewState.Web;
            break;
          case "home":
            _ViewState = ViewState.Home;
            break;
          case "music":
            _ViewState = ViewState.Music;
            break;
          case "tv":
            _ViewState = ViewState.TV;
            break;
          default:
            _ViewState = ViewState.None;
            break;
        }
        switch (sCat.Key.ToLower())
        {
          case "local":
            // Local in the TV view becomes Orb when DisableLocalTV is set. Otherwise it becomes
            // Local and re-enables database queries.
            if (!Properties.Settings.Default.DisableLocalTV || _ViewState != ViewState.TV)
            {
              _SubViewState = SubViewState.Local;
              _DontQueryDB = false;
            }
            else
              _SubViewState = SubViewState.Orb;
            break;
          case "orb":
            _SubViewState = SubViewState.Orb;
            break;
          case "recordedtv":
            // Recorded TV becomes Local when DisableOrb is set outside the video view.
            if (!Properties.Settings.Default.DisableOrb || _ViewState == ViewState.Video)
              _SubViewState = SubViewState.RecordedTV;
            else
              _SubViewState = SubViewState.Local;
            break;
          case "tvtogo":
            _SubViewState = SubViewState.TVToGo;
            break;
          case "rm":
            _SubViewState = SubViewState.Removable;
            break;
          default:
            _SubViewState = SubViewState.None;
            break;
        }
      }
    }
  }

}

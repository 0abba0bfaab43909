using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Ixdalio.WPF.Windows.MSSearchDB;

namespace ZaldaRex
{
    /// <summary>
    /// Interaction logic for TrackListingCtrl.xaml
    /// </summary>     
    public partial class TrackListingCtrl : UserControl
    {
        #region Public Members
        /// <summary>
        /// Both events bubble, so any ancestor element can handle Back and StartPlay without
        /// holding a reference to this control.
        /// </summary>
        public static readonly RoutedEvent GoBackEvent = EventManager.RegisterRoutedEvent("GoBack", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TrackListingCtrl));
        public static readonly RoutedEvent StartPlayEvent = EventManager.RegisterRoutedEvent("StartPlay", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TrackListingCtrl));
        /// <summary>
        /// Snapshot of the displayed list taken by Play. It is null before the first Play and after
        /// ClearPlayingList.
        /// </summary>
        public CollectionView PlayingTrackItems { get { return _PlayingTrackItems; } }
        #endregion


        #region Public Event Handlers
        // Declare the event:  
        public event RoutedEventHandler GoBack
        {
            add { AddHandler(GoBackEvent, value); }
            remove { RemoveHandler(GoBackEvent, value); }
        }
        // Declare the event:  
        public event RoutedEventHandler StartPlay
        {
            add { AddHandler(StartPlayEvent, value); }
            remove { RemoveHandler(StartPlayEvent, value); }
        }
        #endregion

        #region Private Members
        private CollectionView _PlayingTrackItems;
        /// <summary>
        /// The item whose Tag currently holds the playing icon, kept so the icon can be removed
        /// when another item becomes current.
        /// </summary>
        private IFileItem _PreviousItem;
        #endregion

        #region Con/Destructors

        /// <summary>
        /// Constructor
        /// </summary>
        public TrackListingCtrl()
        {
            InitializeComponent();

            _PlayingTrackItems = null;
            _PreviousItem = null;

            //Hook up UI event handlers
            _BackBtn.Click += new RoutedEventHandler(_BackBtn_Click);

            _TrackList.MouseLeftButtonUp += new MouseButtonEventHandler(_TrackList_MouseLeftButtonUp);

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(TrackListingCtrl_DataContextChanged);
        }
        #endregion

        #region UI Event Handlers

        /// <summary>
        /// A click on empty space finds no item container, so it does not start playback.
        /// </summary>
        void _TrackList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Find out which item was clicked on.
            DependencyObject originalSource = e.OriginalSource as DependencyObject;
            object clickedItem = GetClickedItem(_TrackList, originalSource);
            if (clickedItem != null)
            {
                // Plays from the selected item, not from clickedItem. The list has already
                // selected the item on mouse-down, before this mouse-up arrives.
                Play(false);
            }
        }

        /// <summary>
        /// Gets the item clicked on.  
        /// </summary>
        /// <param name="itemsCtrl">The items control which contains the collection of items.</param>
        /// <param name="item">The DependencyObject we are looking for.</param>
        /// <returns>The item that was clicked.</returns>
        object GetClickedItem(ItemsControl itemsCtrl, DependencyObject item)
        {
            object clickedItem = null;

            System.Windows.DependencyObject container = null;
            if (itemsCtrl != null && item != null)
            {
                // Walks up from the clicked visual to the enclosing item container. The result is
                // null when the click was outside every container.
                container = ItemsControl.ContainerFromElement(itemsCtrl, item); // We need to find the container based on the returned item.
            }

            if (container != null && container != DependencyProperty.UnsetValue)
            {
                clickedItem = itemsCtrl.ItemContainerGenerator.ItemFromContainer(container);
            }

            return clickedItem;
        }

        //Set the list to be sorted
        void TrackListingCtrl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The sort is reapplied on every DataContext change, so each new track collection is
            // shown ordered by ItemNameDisplay. It is skipped when the view cannot sort.
            if (_TrackList.Items.CanSort)
            {
                _TrackList.Items.SortDescriptions.Clear();
                _TrackList.Items.SortDescriptions.Add(new SortDescription("ItemNameDisplay", ListSortDirection.Ascending));
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Clears the play list.
        /// </summary>
        public void ClearPlayingList()
        {
            // The icon is cleared before the list is dropped, because ClearPlayIcon reads the
            // current item of the old list.
            ClearPlayIcon();
            _PlayingTrackItems = null;
        }

        public bool IsItemSelected
        {
            get { return (_TrackList.SelectedIndex >= 0); }
        }

        /// <summary>
        /// Plays the tracks.
        /// </summary>
        public void Play(bool selectFirst)
        {
            //Clear out the previous play list
            ClearPlayingList();

            //Add the items in the display order to the playing items list so that when it is shuffled it's only effecting the playing list and not the 
            // ordering of the displayed track list
            List<IFileItem> itemList = new List<IFileItem>();
            // Items enumerates the sorted view, so the play list follows the order on screen.
            foreach (IFileItem item in _TrackList.Items)
            {
                itemList.Add(item);
            }
            // A new CollectionView makes its first item current, or no item when the list is
            // empty.
            _PlayingTrackItems = new CollectionView(itemList);
            // The handler is attached after construction, so the initial current item raises no
            // CurrentChanged. The else branch below covers that case.
            PlayingTrackItems.CurrentChanged += new EventHandler(PlayingTrackItems_CurrentChanged);

            //Set the trackList item defaulting to the first item (if specified or if there is no item selected)
            if (selectFirst)
            {
                _TrackList.SelectedIndex = 0;
            }

            // With no selection, including an empty list, itemToPlay is null and StartPlay is not
            // raised.
            IFileItem itemToPlay = _TrackList.SelectedItem as IFileItem;
            if (itemToPlay != null)
            {
                // When the start item is already current, MoveCurrentTo raises no CurrentChanged,
                // so the icon must be set directly.
                if (itemToPlay != PlayingTrackItems.CurrentItem)
                {
                    //Move to start item
                    PlayingTrackItems.MoveCurrentTo(itemToPlay);
                }
                else
                {
                    SetCurrentPlayIcon();
                }

                this.RaiseEvent(new RoutedEventArgs(TrackListingCtrl.StartPlayEvent, this));
            }
        }

        #endregion

        #region Private Methods

        #region PlayingTrackItems Event Handlers

        void PlayingTrackItems_CurrentChanging(object sender, CurrentChangingEventArgs e)
        {
            SetCurrentPlayIcon();
        }

        /// <summary>
        /// Moves the playing icon to the current item. With no current item, the old icon is
        /// removed and tracking is reset.
        /// </summary>
        public void SetCurrentPlayIcon()
        {
            IFileItem item = PlayingTrackItems.CurrentItem as IFileItem;
            if (item != null)
            {
                //Clear the current playing icon
                if (_PreviousItem != null)
                {
                    _PreviousItem.Tag = null;
                }
                //Set the new item's playing icon
                item.Tag = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/MusicIcon.png"));
                _PreviousItem = item;
            }
            else
            {
                //Clear the current playing icon
                if (_PreviousItem != null)
                {
                    _PreviousItem.Tag = null;
                    _PreviousItem = null;
                }
            }
        }

        public void ClearPlayIcon()
        {
            // Also works before the first Play, when PlayingTrackItems is null. The current item
            // and _PreviousItem can differ, so both are cleared.
            if (PlayingTrackItems != null)
            {
                IFileItem item = PlayingTrackItems.CurrentItem as IFileItem;
                if (item != null)
                {
                    item.Tag = null;
                }
            }
            if (_PreviousItem != null)
            {
                _PreviousItem.Tag = null;
                _PreviousItem = null;
            }
        }

        /// <summary>
        /// Runs whenever the play position moves, e.g. on MoveCurrentTo. It keeps exactly one item
        /// carrying the playing icon.
        /// </summary>
        void PlayingTrackItems_CurrentChanged(object sender, EventArgs e)
        {
            IFileItem item = PlayingTrackItems.CurrentItem as IFileItem;
            if (item != null)
            {
                //Clear the current playing icon
                if (_PreviousItem != null)
                {
                    _PreviousItem.Tag = null;
                }
                //Set the new item's playing icon
                item.Tag = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/MusicIcon.png"));
                _PreviousItem = item;
            }
            else
            {
                //Clear the current playing icon
                if (_PreviousItem != null)
                {
                    _PreviousItem.Tag = null;
                    _PreviousItem = null;
                }
            }
        }
        #endregion

        void _BackBtn_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(TrackListingCtrl.GoBackEvent, this));
        }

        #endregion
    }

    /// <summary>
    /// Returns true only when every bound value is true. An empty values array yields true, and
    /// each value must be a bool or the cast throws.
    /// </summary>
    public class MultiMuteToMuteConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool returnValue = true;

            foreach (object mute in values)
            {
                if ((bool)mute == false)
                {
                    returnValue = false;
                    break;

                }
            }

            return returnValue;
        }

        /// <summary>
        /// Writes the same value back to every bound source, so setting the combined mute state
        /// applies it to all of them.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            //Mute all speakers
            object[] returnValues = new object[targetTypes.Length];
            for (int i = 0; i < targetTypes.Length; i++)
            {
                returnValues[i] = value;
            }

            return returnValues;
        }

        #endregion
    }

    /// <summary>
    /// Turns an item count into the last index, one less, for a scroll bar whose value is an index.
    /// </summary>
    public class LastIndexConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (double)((int)value - 1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}

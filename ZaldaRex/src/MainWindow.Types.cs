using System;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace ZaldaRex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Top-level view the window is showing; None means no view is selected yet.
        /// </summary>
        private enum ViewState {None, Photo, Video, Music, Web, TV, Home};
        /// <summary>
        /// Source of the items in the current view. Local is the indexed files on this PC, Orb is
        /// the remote sharing service, and Removable is attached drives.
        /// </summary>
        private enum SubViewState {None, Local, Orb, RecordedTV, TVToGo, Removable};
        /// <summary>
        /// Positions in the category list, in the order of MainCategories.
        /// </summary>
        private enum MainTab {Home, Web, Photos, Music, Video, TV};
        /// <summary>
        /// Position of the Orb entry in the sub-category list of the Photo and the Video view.
        /// </summary>
        private enum DiscoverSubTab {Photos = 1, Video = 2};


        /// <summary>
        /// Extra event wiring runs after base initialisation, so the named elements from the layout
        /// are already assigned by this point.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The field stays null if the layout does not create this element. The check prevents
            // a NullReferenceException during startup.
            if (_BackToSmallBtn != null)
            {
                _BackToSmallBtn.Click += new RoutedEventHandler(_BackToSmallBtn_Click);
            }
        }
    }
}

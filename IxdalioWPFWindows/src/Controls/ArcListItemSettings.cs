/*
 * Holds two per-item settings as dependency properties, so they can be set from XAML, styles or
 * bindings: an ItemFadeState that defaults to None and a PlayPreview flag that defaults to false.
 */
using System.Windows;

namespace Ixdalio.WPF.Windows.Controls
{
    public class ArcListItemSettings : DependencyObject
    {
        /// <summary>
        /// The metadata has no options or callbacks, so a change only notifies bindings and does
        /// nothing else here.
        /// </summary>
        public static readonly DependencyProperty ItemFadeStateProperty =
            DependencyProperty.Register("ItemFadeState", typeof(ItemFadeState), typeof(ArcListItemSettings),
            new FrameworkPropertyMetadata(ItemFadeState.None));

        public ItemFadeState ItemFadeState
        {
            get { return (ItemFadeState)GetValue(ItemFadeStateProperty); }
            set { SetValue(ItemFadeStateProperty, value); }
        }

        public static readonly DependencyProperty PlayPreviewProperty =
            DependencyProperty.Register("PlayPreview", typeof(bool), typeof(ArcListItemSettings),
            new FrameworkPropertyMetadata(false));

        public bool PlayPreview
        {
            get { return (bool)GetValue(PlayPreviewProperty); }
            set { SetValue(PlayPreviewProperty, value); }
        }
    }

}

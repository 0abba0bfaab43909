using System.Windows;
using System.Windows.Media.Media3D;

namespace Ixdalio.WPF.Windows.Controls
{
    /// <summary>
    /// How a List3D renders its items: not at all, as a bound image, or through the item template.
    /// </summary>
    public enum ItemContentType
    {
        None,
        BitmapSource,
        ContentTemplate
    }

    public enum ItemFadeState
    {
        None,
        FadeLeft,
        FadeRight
    }

    public delegate void ItemClickedEventHandler(object sender, RoutedEventArgs e);

    public delegate void CanPlayItemEventHandler(object sender, CanPlayItemRoutedEventArgs e);

    /// <summary>
    /// The panel of one item in a List3D, with the item it shows and its reflection, if any.
    /// </summary>
    public class ItemModelVisual3D : ModelVisual3D
    {
        private object _Data;
        internal ModelVisual3D _ReflectedModel;

        public object Data
        {
            get { return _Data; }
            set { _Data = value; }
        }
    }

    /// <summary>
    /// The content of a templated item: the templates bind through Data; Tag carries the
    /// control's settings for the item.
    /// </summary>
    public class ItemModelData
    {
        private object _Data;
        private object _Tag;

        public object Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        public object Tag
        {
            get { return _Tag; }
            set { _Tag = value; }
        }
    }
}

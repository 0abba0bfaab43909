using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Ixdalio.WPF.Win32;

namespace Ixdalio.WPF.Windows.Controls
{
    /// <summary>
    /// An Image of the window that HwndHost holds, taken each time the image becomes visible. WPF
    /// cannot draw over a hosted window, so the snapshot stands in for it while an overlay shows.
    /// </summary>
    public class HwndHostSnapshotImage : Image
    {
        public static readonly DependencyProperty HwndHostProperty =
            DependencyProperty.Register("HwndHost", typeof(HwndHost), typeof(HwndHostSnapshotImage), new PropertyMetadata(null));

        public HwndHostSnapshotImage()
        {
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(HwndHostSnapshotImage_IsVisibleChanged);
        }

        /// <summary>
        /// A new snapshot each time the image shows.
        /// </summary>
        void HwndHostSnapshotImage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                TakeSnapshot();
            }
        }

        public HwndHost HwndHost
        {
            get { return (HwndHost)GetValue(HwndHostProperty); }
            set { SetValue(HwndHostProperty, value); }
        }

        void TakeSnapshot()
        {
            HwndHost host = HwndHost;
            if (host == null || host.Handle == IntPtr.Zero)
                return;
            RECT r;
            Win32Methods.GetClientRect(host.Handle, out r);
            if (r.right <= 0 || r.bottom <= 0)
                return;
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(r.right, r.bottom))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
                {
                    IntPtr hdc = g.GetHdc();
                    Win32Methods.PrintWindow(host.Handle, hdc, 0);
                    g.ReleaseHdc(hdc);
                }
                IntPtr hBitmap = bitmap.GetHbitmap();
                BitmapSource source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                Win32Methods.DeleteObject(hBitmap);
                source.Freeze();
                Source = source;
            }
        }
    }
}

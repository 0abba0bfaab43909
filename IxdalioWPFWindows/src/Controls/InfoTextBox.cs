/*
 * Shows a hint in an empty TextBox by swapping its Background for a VisualBrush that paints a grey
 * TextBlock holding the hint. The Loaded handler, the hint-property callback and every text change
 * all call ShowInfo. ShowInfo does nothing until the control is loaded, so the background saved at
 * load is the one that comes back when the hint hides.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ixdalio.WPF.Windows.Controls
{
    /// <summary>
    /// A TextBox that shows TextBoxInfo, greyed, while it holds no text.
    /// </summary>
    public class InfoTextBox : TextBox
    {
        public static readonly DependencyProperty TextBoxInfoProperty =
            DependencyProperty.Register("TextBoxInfo", typeof(string), typeof(InfoTextBox), new PropertyMetadata(null, OnTextBoxInfoChanged));

        private readonly TextBlock _InfoText = new TextBlock();
        private readonly VisualBrush _InfoBrush;
        /// <summary>
        /// Captured once in the Loaded handler and restored each time the hint is hidden.
        /// </summary>
        private Brush _Background;

        public InfoTextBox()
        {
            _InfoText.Foreground = Brushes.Gray;
            _InfoText.Margin = new Thickness(2, 0, 0, 0);
            // Stretch None keeps the hint at its font size instead of scaling it to fill the box,
            // and AlignmentX Left puts it where typed text starts.
            _InfoBrush = new VisualBrush(_InfoText);
            _InfoBrush.Stretch = Stretch.None;
            _InfoBrush.AlignmentX = AlignmentX.Left;
            Loaded += new RoutedEventHandler(InfoTextBox_Loaded);
        }

        /// <summary>
        /// The background set from outside is kept, to come back whenever the hint hides.
        /// </summary>
        void InfoTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            _Background = Background;
            ShowInfo();
        }

        public string TextBoxInfo
        {
            get { return (string)GetValue(TextBoxInfoProperty); }
            set { SetValue(TextBoxInfoProperty, value); }
        }

        static void OnTextBoxInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InfoTextBox box = (InfoTextBox)d;
            box._InfoText.Text = (string)e.NewValue;
            box.ShowInfo();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            ShowInfo();
        }

        private void ShowInfo()
        {
            if (!IsLoaded)
                return;
            _InfoText.FontSize = FontSize;
            _InfoText.FontFamily = FontFamily;
            // The TextBlock is not in any visual tree, so nothing lays it out; measuring and
            // arranging it here gives the brush a size to draw. Doing this on every call picks up
            // font changes.
            _InfoText.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            _InfoText.Arrange(new Rect(_InfoText.DesiredSize));
            // The hint shows only when the box is empty and a non-empty hint is set; otherwise the
            // saved background comes back.
            Background = string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(TextBoxInfo) ? _InfoBrush : _Background;
        }
    }
}

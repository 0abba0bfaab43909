/*
 * A text box that selects all its text on gaining focus; a mouse press while it lacks focus only
 * calls Focus and never reaches the base OnMouseDown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixdalio.WPF.Windows.Controls
{
    /// <summary>
    /// Selects all text when getting focus
    /// </summary>
    public class SelectAllOnFocusTextBox : TextBox
    {
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            this.SelectAll();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (!this.IsFocused)
            {
                this.Focus();
                return;
            }

            base.OnMouseDown(e);
        }

    }

}

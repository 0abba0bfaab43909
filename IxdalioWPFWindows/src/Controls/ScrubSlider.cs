/*
 * A Slider that holds off TrackValue updates while the left button is down and reports each mouse
 * release over the track through MouseUpValueChanged. A press sets _IgnoreValue, and button-up or
 * leaving the control clears it. While it is set, OnTrackValueChanged stores the incoming value
 * instead of moving Value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Runtime.CompilerServices;


namespace Ixdalio.WPF.Windows.Controls
{
	public class ScrubSlider : Slider
	{	
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Hooks release on the template's PART_Track; with no such part, MouseUpValueChanged
			// is never raised.
			_Thumb = this.GetTemplateChild("PART_Track") as FrameworkElement;
			if (_Thumb != null)
			{
				_Thumb.PreviewMouseUp += new MouseButtonEventHandler(_Thumb_PreviewMouseUp);
			}
		}

        public event RoutedPropertyChangedEventHandler<Double> MouseUpValueChanged;
		private FrameworkElement _Thumb;
		private double _PreviousValue;
		private double _PreviousReleaseValue;
        private bool _IgnoreValue = false;

        public static readonly DependencyProperty TrackValueProperty = DependencyProperty.Register("TrackValue",
            typeof(double), typeof(ScrubSlider),
            new FrameworkPropertyMetadata((double)0, new System.Windows.PropertyChangedCallback(OnTrackValueChanged)));

        public double TrackValue
        {
            get { return (double)this.GetValue(ScrubSlider.TrackValueProperty); }
            set { this.SetValue(ScrubSlider.TrackValueProperty, value); }
        }

        /// <summary>
        /// When no press is under way, a new TrackValue moves Value; during a press it only goes
        /// into _PreviousValue, so Value is left where the user's press put it.
        /// </summary>
        private static void OnTrackValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrubSlider slider = d as ScrubSlider;
            double value = (double)slider.GetValue(ScrubSlider.TrackValueProperty);
            if (!slider._IgnoreValue)
            {
                slider.Value = value;
            }
            else
            {
                slider._PreviousValue = value;
            }
        }

		/// <summary>
		/// The old value is Value at the previous release (0 before the first one) and the new
		/// value is Value now; afterwards the stored release value moves on.
		/// </summary>
		private void _Thumb_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (MouseUpValueChanged != null)
			{
                MouseUpValueChanged(this, new RoutedPropertyChangedEventArgs<Double>(_PreviousReleaseValue, this.Value));
			}
			_PreviousReleaseValue = this.Value;
		}

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _IgnoreValue = true;
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            _IgnoreValue = false;
            base.OnPreviewMouseLeftButtonUp(e);
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            _IgnoreValue = false;
            base.OnMouseLeave(e);
        }
	}
}

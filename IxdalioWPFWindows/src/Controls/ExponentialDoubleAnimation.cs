/*
 * Supplies a double animation that WPF drives through GetCurrentValueCore on each clock tick.
 * From, To, EdgeBehavior and Power are dependency properties, so they can be set in markup, bound,
 * and copied when the animation is cloned or frozen. CreateInstanceCore lets Freezable build those
 * copies as this type.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Ixdalio.WPF.Windows.Controls
{
    public enum EdgeBehavior
    {
        EaseIn,
        EaseOut
    }

    /// <summary>
    /// Animates a double from From to To along a power curve: EaseIn starts slowly
    /// (progress^Power), EaseOut ends slowly (1 - (1 - progress)^Power). A missing From or To is
    /// the animated property's base value.
    /// </summary>
    public class ExponentialDoubleAnimation : DoubleAnimationBase
    {
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(double?), typeof(ExponentialDoubleAnimation), new PropertyMetadata(null));

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(double?), typeof(ExponentialDoubleAnimation), new PropertyMetadata(null));

        public static readonly DependencyProperty EdgeBehaviorProperty =
            DependencyProperty.Register("EdgeBehavior", typeof(EdgeBehavior), typeof(ExponentialDoubleAnimation), new PropertyMetadata(EdgeBehavior.EaseIn));

        /// <summary>
        /// The default Power of 2 gives a quadratic curve; a Power of 1 makes either edge behaviour
        /// linear.
        /// </summary>
        public static readonly DependencyProperty PowerProperty =
            DependencyProperty.Register("Power", typeof(double), typeof(ExponentialDoubleAnimation), new PropertyMetadata(2.0));

        public double? From
        {
            get { return (double?)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public double? To
        {
            get { return (double?)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        public EdgeBehavior EdgeBehavior
        {
            get { return (EdgeBehavior)GetValue(EdgeBehaviorProperty); }
            set { SetValue(EdgeBehaviorProperty, value); }
        }

        public double Power
        {
            get { return (double)GetValue(PowerProperty); }
            set { SetValue(PowerProperty, value); }
        }

        protected override double GetCurrentValueCore(double defaultOriginValue, double defaultDestinationValue, AnimationClock animationClock)
        {
            double from = From ?? defaultOriginValue;
            double to = To ?? defaultDestinationValue;
            // CurrentProgress is null when the clock is not running; treating it as 0 returns
            // From.
            double progress = animationClock.CurrentProgress ?? 0;
            // With Power 2 at progress 0.5, EaseIn gives 0.25 and EaseOut gives 0.75, so from 0 to
            // 100 the value is 25 or 75. Both curves reach 0 at progress 0 and 1 at progress 1.
            double eased = EdgeBehavior == EdgeBehavior.EaseIn
                ? Math.Pow(progress, Power)
                : 1 - Math.Pow(1 - progress, Power);
            // Eased progress scales the span, so at progress 1 the result lands exactly on to.
            return from + (to - from) * eased;
        }

        protected override Freezable CreateInstanceCore()
        {
            // Freezable needs a fresh instance of the concrete type to clone into; the base class
            // copies the property values.
            return new ExponentialDoubleAnimation();
        }
    }
}

/*
 * Shows picture content through two alternating image slots, DisplayA and DisplayB, so the newest
 * picture and the one before it are held at the same time. Each content change runs Swap, which
 * frees the picture of the item the target slot last showed, loads the new content into the slot
 * State does not name, refreshes the read-only HasDisplayA and HasDisplayB flags, then flips State
 * to that slot. An OrbFileItem is bound through its Image property; a FileItem is loaded as a
 * BitmapImage from its Url.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ixdalio.WPF.Windows.MSSearchDB;

namespace ZaldaRex
{
    public class PictureContentControl : ContentControl
    {

        /// <summary>
        /// State defaults to A, so the first content goes into DisplayB. The HasDisplay flags are
        /// registered read-only and can be set only through their private keys.
        /// </summary>
        static PictureContentControl()
        {
            DisplayAProperty = DependencyProperty.Register("DisplayA",
                                                    typeof(ImageSource),
                                                    typeof(PictureContentControl));

            DisplayBProperty = DependencyProperty.Register("DisplayB",
                                                    typeof(ImageSource),
                                                    typeof(PictureContentControl));

            StateProperty = DependencyProperty.Register("State",
                                                typeof(State),
                                                typeof(PictureContentControl), new PropertyMetadata(State.A));


            HasDisplayAPropertyKey = DependencyProperty.RegisterReadOnly("HasDisplayA",
                                       typeof(bool), typeof(PictureContentControl), new PropertyMetadata(false));

            HasDisplayBPropertyKey = DependencyProperty.RegisterReadOnly("HasDisplayB",
                                       typeof(bool), typeof(PictureContentControl), new PropertyMetadata(false));

        }

        public PictureContentControl()
        {
     
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // The base call runs first, so Content already holds the new value when Swap reads it.
            Swap();
        }


        public static DependencyProperty DisplayAProperty;

        public object DisplayA
        {
            get
            {
                return (object)GetValue(DisplayAProperty);
            }
            set
            {
                SetValue(DisplayAProperty, value);
            }
        }

        /// <summary>
        /// Names the slot that holds the newest content; the other slot keeps the previous picture
        /// until the next change reuses it.
        /// </summary>
        public static DependencyProperty StateProperty;

        public State State
        {
            get
            {
                return (State)GetValue(StateProperty);
            }
            set
            {
                SetValue(StateProperty, value);
            }
        }

        public static DependencyProperty DisplayBProperty;

        public object DisplayB
        {
            get
            {
                return (object)GetValue(DisplayBProperty);
            }
            set
            {
                SetValue(DisplayBProperty, value);
            }
        }

        /// <summary>
        /// Private key, so outside code can read HasDisplayA but only SetHasDisplayA can change it.
        /// </summary>
        private static DependencyPropertyKey HasDisplayAPropertyKey;

        public object HasDisplayA
        {
            get
            {
                return (bool)GetValue(HasDisplayAPropertyKey.DependencyProperty);
            }
        }

        private void SetHasDisplayA(bool hasItem)
        {
            SetValue(HasDisplayAPropertyKey, hasItem);
        }

        private static DependencyPropertyKey HasDisplayBPropertyKey;

        public object HasDisplayB
        {
            get
            {
                return (bool)GetValue(HasDisplayBPropertyKey.DependencyProperty);
            }
        }

        private void SetHasDisplayB(bool hasItem)
        {
            SetValue(HasDisplayBPropertyKey, hasItem);
        }



        /// <summary>
        /// Neither State nor the HasDisplay flags are touched here; the flags keep their last
        /// values until the next content change runs Swap.
        /// </summary>
        public void ClearDisplay()
        {
            DisplayA = null;
            DisplayB = null;
        }

        /// <summary>
        /// Trace from State A: content X binds DisplayB to X and sets State B; content Y binds
        /// DisplayA to Y and sets State A; content Z clears X's Image, rebinds DisplayB to Z and
        /// sets State B. Content of neither type leaves the target slot with its old value.
        /// </summary>
        private void Swap()
        {
            if (State == State.A)
            {
                // This binding still points at the item from two changes ago, so its Image is set
                // to null before the slot is reused.
                BindingExpression bExpression = this.GetBindingExpression(PictureContentControl.DisplayBProperty);
                if (bExpression != null)
                {
                    if (bExpression.DataItem is OrbFileItem)
                    {
                        OrbFileItem bItem = bExpression.DataItem as OrbFileItem;
                        bItem.Image = null;
                        // We're done with the source image.
                    }
                }

                if (this.Content is OrbFileItem)
                {
                    OrbFileItem item = Content as OrbFileItem;
                    // Bound rather than copied, so DisplayB picks up a later change to the item's
                    // Image when the item reports it.
                    Binding primeBinding = new Binding("Image");
                    primeBinding.Source = item;
                    this.SetBinding(PictureContentControl.DisplayBProperty, primeBinding);
                }
                else if (Content is FileItem)
                {
                    FileItem item = Content as FileItem;
                    // RelativeOrAbsolute accepts Url as either a full or a relative URI.
                    this.DisplayB = new BitmapImage(new Uri(item.Url, UriKind.RelativeOrAbsolute));
                }

                // Flags are computed after the slot is filled and before State flips, so anything
                // reacting to State sees them already current.
                SetHasDisplayA(DisplayA != null);
                SetHasDisplayB(DisplayB != null);

                this.State = State.B;
            }
            else
            {
                // Same steps as the branch above with the slots reversed: DisplayA is released and
                // refilled, then State returns to A.
                BindingExpression bExpression = this.GetBindingExpression(PictureContentControl.DisplayAProperty);
                if (bExpression != null)
                {
                    if (bExpression.DataItem is OrbFileItem)
                    {
                        OrbFileItem bItem = bExpression.DataItem as OrbFileItem;
                        bItem.Image = null;
                        // We're done with the source image.
                    }
                }

                if (this.Content is OrbFileItem)
                {
                    OrbFileItem primeItem = Content as OrbFileItem;
                    Binding primeBinding = new Binding("Image");
                    primeBinding.Source = primeItem;
                    this.SetBinding(PictureContentControl.DisplayAProperty, primeBinding);
                }
                else if (Content is FileItem)
                {
                    FileItem item = Content as FileItem;
                    this.DisplayA = new BitmapImage(new Uri(item.Url, UriKind.RelativeOrAbsolute));
                }

                SetHasDisplayA(DisplayA != null);
                SetHasDisplayB(DisplayB != null);
                this.State = State.A;
            }
        }

    }
}

/*
 * Draws Source as a nine-slice image. Padding marks border bands cut from the source: the corners
 * keep their size, the top and bottom bands stretch across, the side bands stretch down, and the
 * center stretches both ways to fill RenderSize. OnRender clamps the bands and pushes a guideline
 * set for pixel snapping. It then hands each of the nine source rectangles, with its target
 * rectangle, to DrawImage, which skips any that are empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ixdalio.WPF.Windows.Controls
{
    public class NineGridImage : FrameworkElement
    {
        /// <summary>
        /// AffectsRender makes a new Source or Padding value run OnRender again.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = 
            Image.SourceProperty.AddOwner(typeof(NineGridImage),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty PaddingProperty =
            Control.PaddingProperty.AddOwner(typeof(NineGridImage),
            new FrameworkPropertyMetadata(new Thickness(), FrameworkPropertyMetadataOptions.AffectsRender));

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty);  }
            set { SetValue(SourceProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            ImageSource source = Source;
            if (source != null)
            {
                // imgHgt holds the source's width and imgWid its height, and renderHgt and
                // renderWid follow the same order, so every horizontal value below is built from
                // the Hgt names.
                double imgHgt = source.Width;
                double imgWid = source.Height;

                double renderHgt = RenderSize.Width;
                double renderWid = RenderSize.Height;

                Thickness pad = Padding;
                // Right and bottom are clamped against what left and top leave, so the two bands
                // never overlap in source or element. Example: a source 100 wide, an element 60
                // wide and Padding 40 left and right give tLeft = 40 and tRight = min(40, 60, 20)
                // = 20. The source middle is then 40 wide and the element middle 0, which
                // DrawImage skips.
                double tLeft = Clamp(pad.Left, imgHgt, renderHgt);
                double tRight = Clamp(pad.Right, imgHgt - tLeft, renderHgt - tLeft);
                double tTop = Clamp(pad.Top, imgWid, renderWid);
                double tBottom = Clamp(pad.Bottom, imgWid - tTop, renderWid - tTop);

                double mHgt = imgHgt - tLeft - tRight;
                double mWid = imgWid - tTop - tBottom;

                double rmHgt = renderHgt - tLeft - tRight;
                double rmWid = renderWid - tTop - tBottom;

                // Guidelines at each outer edge and band border snap the slices to device pixels,
                // so adjacent slices meet on whole pixels.
                double[] column = new double[] { 0, tLeft, renderHgt - tRight, renderHgt };
                double[] row = new double[] { 0, tTop, renderWid - tBottom, renderWid };
                GuidelineSet guidelines = new GuidelineSet(column, row);
                guidelines.Freeze();
                drawingContext.PushGuidelineSet(guidelines);

                // Top
                DrawImage(drawingContext, source, new Rect(0, 0, tLeft, tTop), new Rect(0, 0, tLeft, tTop));
                DrawImage(drawingContext, source, new Rect(tLeft, 0, mHgt, tTop), new Rect(tLeft, 0, rmHgt, tTop));
                DrawImage(drawingContext, source, new Rect(imgHgt - tRight, 0, tRight, tTop), new Rect(renderHgt - tRight, 0, tRight, tTop));

                // Middle
                DrawImage(drawingContext, source, new Rect(0, tTop, tLeft, mWid), new Rect(0, tTop, tLeft, rmWid));
                DrawImage(drawingContext, source, new Rect(tLeft, tTop, mHgt, mWid), new Rect(tLeft, tTop, rmHgt, rmWid));
                DrawImage(drawingContext, source, new Rect(imgHgt - tRight, tTop, tRight, mWid), new Rect(renderHgt - tRight, tTop, tRight, rmWid));

                // Bottom
                DrawImage(drawingContext, source, new Rect(0, imgWid - tBottom, tLeft, tBottom), new Rect(0, renderWid - tBottom, tLeft, tBottom));
                DrawImage(drawingContext, source, new Rect(tLeft, imgWid - tBottom, mHgt, tBottom), new Rect(tLeft, renderWid - tBottom, rmHgt, tBottom));
                DrawImage(drawingContext, source, new Rect(imgHgt - tRight, imgWid - tBottom, tRight, tBottom), new Rect(renderHgt - tRight, renderWid - tBottom, tRight, tBottom));

                drawingContext.Pop();
            }
        }

        private double Clamp(double value, double maxLimit1, double maxLimit2)
        {
            // Takes the smallest of value and both limits and floors it at 0, so a negative
            // padding becomes 0.
            return Math.Max(0, Math.Min(Math.Min(value, maxLimit1), maxLimit2));
        }

        private void DrawImage(DrawingContext drawingContext, ImageSource imageSource, Rect imageRect, Rect elementRect)
        {
            // DrawingContent doesn't like to draw rects that have a 0 width or 0 height.
            if (imageRect.Width > 0 && imageRect.Height > 0 && elementRect.Width > 0 && elementRect.Height > 0)
            {
                // The absolute Viewbox picks out the slice in source units, and the brush's
                // default Fill stretch scales it into elementRect.
                ImageBrush imageBrush = new ImageBrush(Source);
                imageBrush.Viewbox = imageRect;
                imageBrush.ViewboxUnits = BrushMappingMode.Absolute;
                imageBrush.Freeze();
                drawingContext.DrawRectangle(imageBrush, null, elementRect);
            }

        }
    }

}

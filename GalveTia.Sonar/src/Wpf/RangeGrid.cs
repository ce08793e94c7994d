/*
 * Draws range rings and labels over a sonar image in the image's own pixel grid. UpdateGrid clears
 * the canvas and sizes it to the image. It then walks from the first ring at or after the start
 * range up to the stop range, in steps of RangeIncrement converted to internal units. Each ring is
 * a polyline across the field of view, labelled just right of its end. ShowLabels toggles label
 * visibility without redrawing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using GalveTia.Sonar.Interfaces;

namespace GalveTia.Sonar.Wpf
{
    /// <summary>
    /// Range rings over the sonar image, one every RangeIncrement (in the user's distance unit),
    /// each with its range as a label at the end of the fan. Drawn in the image's pixels.
    /// </summary>
    public class RangeGrid : Canvas
    {
        public static readonly DependencyProperty TrimToStartRangeProperty =
            DependencyProperty.Register("TrimToStartRange", typeof(bool), typeof(RangeGrid), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowLabelsProperty =
            DependencyProperty.Register("ShowLabels", typeof(bool), typeof(RangeGrid), new PropertyMetadata(true, (d, e) => ((RangeGrid)d).OnShowLabelsChanged()));

        /// <summary>
        /// Counts the rings from the start range instead of from the sonar.
        /// </summary>
        public bool TrimToStartRange
        {
            get { return (bool)GetValue(TrimToStartRangeProperty); }
            set { SetValue(TrimToStartRangeProperty, value); }
        }

        public bool ShowLabels
        {
            get { return (bool)GetValue(ShowLabelsProperty); }
            set { SetValue(ShowLabelsProperty, value); }
        }

        public double RangeIncrement { get; set; }

        public void UpdateGrid(IImage image, IPingImageViewModel vm)
        {
            Children.Clear();
            Width = image.Width;
            Height = image.Height;
            double start = vm.StartRange.Internal, stop = vm.StopRange.Internal;
            // Metres per displayed unit, so that rings fall on round numbers of the user's unit.
            double scale = stop / vm.StopRange.External;
            // With TrimToStartRange, rings and labels count from the start range; otherwise from
            // 0.
            double step = RangeIncrement * scale, origin = TrimToStartRange ? start : 0;
            // The negated test also catches NaN, e.g. from a 0/0 scale, and a zero or negative
            // step that would never reach stop.
            if (!(step > 0))
            {
                return;
            }
            var rings = new PathGeometry();
            // First ring is the first multiple of step from origin at or past start: start 3,
            // origin 0, step 2 gives Ceiling(1.5) = 2, so rings at 4, 6, 8 ... up to stop.
            for (double r = origin + step * Math.Ceiling((start - origin) / step); r <= stop; r += step)
            {
                var figure = new PathFigure { StartPoint = Pixel(image, r, image.FOVMinAngle) };
                // Inner points advance 1 at a time from FOVMinAngle + 1; the exact FOVMaxAngle
                // point is added after the loop so each ring ends on the fan's edge.
                for (double b = image.FOVMinAngle + 1; b < image.FOVMaxAngle; b++)
                {
                    figure.Segments.Add(new LineSegment(Pixel(image, r, b), true));
                }
                var end = Pixel(image, r, image.FOVMaxAngle);
                figure.Segments.Add(new LineSegment(end, true));
                rings.Figures.Add(figure);
                var label = new TextBlock
                {
                    Text = ((r - origin) / scale).ToString("0.##", CultureInfo.CurrentCulture),
                    Foreground = Brushes.White,
                    Visibility = ShowLabels ? Visibility.Visible : Visibility.Collapsed,
                };
                SetLeft(label, end.X + 2);
                SetTop(label, end.Y);
                Children.Add(label);
            }
            // Inserted at index 0 so the ring path is drawn beneath the labels added in the loop.
            Children.Insert(0, new Path { Data = rings, Stroke = Brushes.White, StrokeThickness = 1, Opacity = 0.6 });
        }

        private static Point Pixel(IImage image, double range, double bearing)
        {
            int x, y;
            // The mapping yields integer pixels, so ring points snap to whole pixels.
            image.GetPixelCoordinateAtRangeBearing((float)range, (float)bearing, out x, out y);
            return new Point(x, y);
        }

        private void OnShowLabelsChanged()
        {
            foreach (var label in Children)
            {
                // Only TextBlocks are labels; the ring Path is skipped.
                if (label is TextBlock)
                {
                    ((TextBlock)label).Visibility = ShowLabels ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
    }
}

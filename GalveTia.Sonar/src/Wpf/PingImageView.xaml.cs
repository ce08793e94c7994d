/*
 * Shows a sonar ping bitmap in a WPF control and draws two overlays on it: range rings from the
 * RangeGrid element and detection points on DetectionPath. A new Image goes through
 * ImagePropertyHandler to OnImageChanged, which swaps the bitmap. When RecalcGridRequired finds
 * the geometry differs, UpdateGrid picks a ring spacing and refreshes the overlay. New RangeData
 * goes through CreateRangeProfileGeometry and UpdateGeometryFromPoints to DetectionPath, but only
 * once Image is set, because that path reads the already-assigned PingImage.Source. Mouse events
 * are packed into a fresh MouseEventInfo on MouseInfo, and size changes are copied into PanelWidth
 * and PanelHeight.
 */
namespace GalveTia.Sonar.Wpf
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.ComponentModel;
    using GalveTia.Unit.Attributes;
    using GalveTia.Sonar.Interfaces;
    using System.Collections.Generic;
    using GalveTia.Sonar.Helpers;

    /// <summary>
    /// Displays a color image, and provides options for rotation.
    /// </summary>
    [UnitContainerAttribute]
    public partial class PingImageView : UserControl
    {
        /// <summary>
        /// Each change is routed to OnImageChanged via ImagePropertyHandler, which is where the
        /// bitmap and the grid are refreshed.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image",
            typeof(IImage), typeof(PingImageView), new UIPropertyMetadata(null, ImagePropertyHandler));

        /// <summary>
        /// A change flips the image horizontally through OnIsBacksideChanged. The current value
        /// also mirrors mouse X in the mouse handlers and negates bearings when detection points
        /// are placed.
        /// </summary>
        public static readonly DependencyProperty IsBacksideProperty = DependencyProperty.Register("IsBackside",
            typeof(bool), typeof(PingImageView), new UIPropertyMetadata(false, IsBacksidePropertyHandler));

        /// <summary>
        /// This has no change callback, and no code in this class reads it.
        /// </summary>
        public static readonly DependencyProperty PingImageRotationProperty = DependencyProperty.Register("PingImageRotation",
            typeof(double), typeof(PingImageView), new UIPropertyMetadata(0.0));

        /// <summary>
        /// This has no change callback, and no code in this class reads it.
        /// </summary>
        public static readonly DependencyProperty RotationProperty = DependencyProperty.Register("Rotation",
            typeof(double), typeof(PingImageView), new UIPropertyMetadata(0.0));

        /// <summary>
        /// It is written only by PingImageView_SizeChanged, together with PanelHeight, from
        /// ActualWidth.
        /// </summary>
        public static readonly DependencyProperty PanelWidthProperty = DependencyProperty.Register("PanelWidth",
            typeof(double), typeof(PingImageView), new UIPropertyMetadata(0.0));

        public static readonly DependencyProperty PanelHeightProperty = DependencyProperty.Register("PanelHeight",
            typeof(double), typeof(PingImageView), new UIPropertyMetadata(0.0));

        public static readonly DependencyProperty ShowDetectionLineProperty = DependencyProperty.Register("ShowDetectionLine",
            typeof(bool), typeof(PingImageView), new UIPropertyMetadata(false));

        /// <summary>
        /// It is registered without metadata, so it defaults to null until the first mouse event
        /// assigns a new MouseEventInfo.
        /// </summary>
        public static readonly DependencyProperty MouseInfoProperty = DependencyProperty.Register("MouseInfo", typeof(MouseEventInfo),
            typeof(PingImageView));

        /// <summary>
        /// Each change rebuilds the detection overlay via RangeDataPropertyHandler, provided Image
        /// is already set.
        /// </summary>
        public static readonly DependencyProperty RangeDataProperty = DependencyProperty.Register("RangeData",
           typeof(IRangeData), typeof(PingImageView), new UIPropertyMetadata(null, RangeDataPropertyHandler));

        public static readonly DependencyProperty ShowLogoProperty = DependencyProperty.Register("ShowLogo",
            typeof(bool), typeof(PingImageView), new UIPropertyMetadata(false));

        /// <summary>
        /// It holds the last image passed to UpdateGrid.
        /// </summary>
        private IImage _cachedColorImage = null;

        /// <summary>
        /// The static callbacks cast the sender and skip it when it is not a PingImageView, then
        /// forward to the instance's virtual handler.
        /// </summary>
        private static void ImagePropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as PingImageView;
            if (obj != null)
            {
                obj.OnImageChanged(e.OldValue as IImage, e.NewValue as IImage);
            }
        }

        private static void IsBacksidePropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as PingImageView;
            if (obj != null)
            {
                obj.OnIsBacksideChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        private static void RangeDataPropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as PingImageView;
            if (obj != null)
            {
                obj.OnRangeDataChanged(e.OldValue as IRangeData, e.NewValue as IRangeData);
            }
        }

        /// <summary>
        /// InitializeComponent must run first because it creates PingImage, whose events are
        /// subscribed next. Move, down and up all share one handler.
        /// </summary>
        public PingImageView()
        {
            this.InitializeComponent();
            this.SizeChanged += new SizeChangedEventHandler(this.PingImageView_SizeChanged);
            this.PingImage.MouseMove += new MouseEventHandler(PingImage_MouseAction);
            this.PingImage.MouseDown += new MouseButtonEventHandler(PingImage_MouseAction);
            this.PingImage.MouseUp += new MouseButtonEventHandler(PingImage_MouseAction);
            this.PingImage.MouseWheel += new MouseWheelEventHandler(PingImage_MouseWheel);
        }

        /// <summary>
        /// It builds the same data as PingImage_MouseAction and also flags the event as a wheel
        /// event with its delta.
        /// </summary>
        void PingImage_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var pt = e.GetPosition(this.PingImage);
            // On a backside view, X is mirrored against the source width so it refers to the
            // unflipped bitmap. For example, with a width of 512 and a cursor X of 100, X becomes
            // 412.
            if (this.IsBackside)
            {
                pt.X = this.PingImage.Source.Width - pt.X;
            }

            // The background point is never mirrored.
            var bgPt = e.GetPosition(this.gridBG);

            MouseEventInfo mouseEventInfo = new MouseEventInfo()
            {
                ImageCursorPoint = pt,
                BackgroundCursorPoint = bgPt,
                LeftButtonState = e.LeftButton,
                RightButtonState = e.RightButton,
                MouseWheelEvent = true,
                MouseWheelDelta = e.Delta
            };

            // Each event assigns a new MouseEventInfo object, so anything bound to MouseInfo sees
            // one update per event.
            this.MouseInfo = mouseEventInfo;
        }

        /// <summary>
        /// MouseEventArgs covers the move, down and up events, so a single handler serves all
        /// three.
        /// </summary>
        void PingImage_MouseAction(object sender, MouseEventArgs e)
        {
            var pt = e.GetPosition(this.PingImage);
            if (this.IsBackside)
            {
                pt.X = this.PingImage.Source.Width - pt.X;
            }

            var bgPt = e.GetPosition(this.gridBG);

            MouseEventInfo mouseEventInfo = new MouseEventInfo()
            {
                ImageCursorPoint = pt,
                BackgroundCursorPoint = bgPt,
                LeftButtonState = e.LeftButton,
                RightButtonState = e.RightButton
            };

            this.MouseInfo = mouseEventInfo;
        }

        /// <summary>
        /// It copies the actual size into the dependency properties so bindings can follow the
        /// control's rendered size.
        /// </summary>
        private void PingImageView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.PanelHeight = this.ActualHeight;
            this.PanelWidth = this.ActualWidth;
        }

        [Bindable(true), Category("Behaviour")]
        public IImage Image
        {
            get { return GetValue(ImageProperty) as IImage; }
            set { SetValue(ImageProperty, value); }
        }

        [Category("Behaviour"), Bindable(true)]
        public bool IsBackside
        {
            get { return (bool)GetValue(IsBacksideProperty); }
            set { SetValue(IsBacksideProperty, value); }
        }

        [Category("Rotation"), Bindable(true)]
        public double Rotation
        {
            get { return (double)GetValue(RotationProperty); }
            set { SetValue(RotationProperty, value); }
        }
        [Category("ShowLogo"), Bindable(true)]
        public bool ShowLogo
        {
            get { return (bool)GetValue(ShowLogoProperty); }
            set { SetValue(ShowLogoProperty, value); }
        }
        [Bindable(true)]
        public double PingImageRotation
        {
            get { return (double)GetValue(PingImageRotationProperty); }
            set { SetValue(PingImageRotationProperty, value); }
        }

        public double PanelWidth
        {
            get { return (double)GetValue(PanelWidthProperty); }
            set { SetValue(PanelWidthProperty, value); }
        }

        public double PanelHeight
        {
            get { return (double)GetValue(PanelHeightProperty); }
            set { SetValue(PanelHeightProperty, value); }
        }

        public bool ShowDetectionLine
        {
            get { return (bool)GetValue(ShowDetectionLineProperty); }
            set { SetValue(ShowDetectionLineProperty, value); }
        }

        public MouseEventInfo MouseInfo
        {
            get { return GetValue(MouseInfoProperty) as MouseEventInfo; }
            set { SetValue(MouseInfoProperty, value); }
        }

        public IRangeData RangeData
        {
            get { return GetValue(RangeDataProperty) as IRangeData; }
            set { SetValue(RangeDataProperty, value); }
        }
        /// <summary>
        /// Each point becomes a 2 by 2 pixel square, and all of them are grouped into one geometry.
        /// The geometry is frozen before it is assigned to DetectionPath, which makes it immutable.
        /// </summary>
        private void UpdateGeometryFromPoints(List<Point> points, List<float> intensities)
        {
            var geometry = new GeometryGroup();
            const float pixSize = 2;

            for (int i = 0; i < points.Count; i++)
            {
                var p = points[i];
                var pg = new RectangleGeometry(new Rect(p.X, p.Y, pixSize, pixSize));

                geometry.Children.Add(pg);
            }

            // Nonzero filling paints overlapping squares as one filled area.
            geometry.FillRule = FillRule.Nonzero;

            geometry.Freeze();

            this.DetectionPath.Data = geometry;


        }
        /// <summary>
        /// Range, bearing and intensity lists are paired by index. Each range below 999 is turned
        /// into a pixel, which is kept only inside the bitmap bounds. A null image or null range
        /// data leaves no points, so the path is cleared.
        /// </summary>
        private void CreateRangeProfileGeometry(IImage Image, IRangeData rangeData)
        {
            List<Point> points = new List<Point>();
            List<float> intensities = new List<float>();

            if (Image != null && rangeData != null)
            {
                var ranges = rangeData.GetRanges();
                var bearings = rangeData.GetBearings();
                var intensitiesData = rangeData.GetIntensities();
                // An empty range list clears the path right away.
                if (ranges.Count == 0)
                {
                    this.DetectionPath.Data = null;
                    return;
                }

                // The bounds come from PingImage.Source, which OnImageChanged must already have
                // set. They are truncated to integers, so a width of 512.0 allows X from 0 to 511.
                int maxX = (int)this.PingImage.Source.Width;
                int maxY = (int)this.PingImage.Source.Height;
                var isBackside = this.IsBackside;

                for (int i = 0; i < ranges.Count; i++)
                {
                    var range = ranges[i];
                    var bearing = bearings[i];
                    if (isBackside)
                    {
                        // On a backside view, a bearing of 10 becomes -10, so the point lands on
                        // the other side of the bitmap.
                        bearing = -bearing;
                    }

                    const float NO_RETURN_RANGE = 999f;
                    // Ranges of 999 or more are treated as no return and produce no point.
                    if (range < NO_RETURN_RANGE)
                    {
                        int x, y;
                        Image.GetPixelCoordinateAtRangeBearing(range, bearing, out x, out y);
                        if (x >= 0 && x < maxX && y >= 0 && y < maxY)
                        {
                            points.Add(new Point(x, y));
                            intensities.Add(intensitiesData[i]);
                        }
                    }
                }
            }

            if (points.Count > 0)
            {
                UpdateGeometryFromPoints(points, intensities);
            }
            else
            {
                this.DetectionPath.Data = null;
            }

        }

        /// <summary>
        /// This assumes PingImage.RenderTransform is a ScaleTransform. A ScaleX of -1 mirrors the
        /// image, and 1 restores it. Existing detection geometry is not rebuilt here.
        /// </summary>
        protected virtual void OnIsBacksideChanged(bool OldValue, bool NewValue)
        {
            var transform = this.PingImage.RenderTransform as ScaleTransform;
            transform.ScaleX = NewValue ? -1 : 1;
        }

        /// <summary>
        /// The cheaper checks run first, and the first difference found returns true. A null new
        /// image returns false, and a null old image returns true. For example, two images 512 wide
        /// with equal heights and MaxRangeOfPixel still need a new grid if GetPixelRange(256, 0)
        /// differs between them.
        /// </summary>
        private bool RecalcGridRequired(IImage src, IImage dst)
        {
            const int col = 0;   // x-index
            if (dst == null) // invalid new value
            {
                return false;   // not worth trying to fix
            }
            if (src == null) // no opportunity to compare existing to new image => definitely need new grid
            {
                return true;
            }
            if (src.Width != dst.Width)
            {
                return true;    // definitely need new grid structure
            }
            int center = dst.Width / 2;
            if (src.GetPixelRange(center, col) != dst.GetPixelRange(center, col))
            {
                return true;    // need new grid entirely, first pixel in range is different
            }
            if (src.Height != dst.Height)
            {
                return true;    // definitely need new grid structure
            }
            if (src.MaxRangeOfPixel != dst.MaxRangeOfPixel)
            {
                return true;    // need new grid entirely
            }
            // Because the heights are equal at this point, src.Height is also dst.Height.
            if (src.GetPixelRange(center, src.Height) != dst.GetPixelRange(center, src.Height)) // last pixel in range different
            {
                return true;    // need new grid, and it could be a whole lot more complex than "just" an arc count change
            }
            return false;   // should be no change
        }
        /// <summary>
        /// A null image is ignored, so the previous bitmap stays on screen. GetBitmap's result is
        /// cast to ImageSource, which throws if it is not one. The grid is redrawn only when
        /// RecalcGridRequired says so, using DataContext as the view model.
        /// </summary>
        protected virtual void OnImageChanged(IImage OldValue, IImage NewValue)
        {
            if (NewValue == null)
            {
                return;
            }
            var bmp = NewValue.GetBitmap();
            bool recalc = this.RecalcGridRequired(OldValue, NewValue);
            this.PingImage.Source = (ImageSource)bmp;
            if (recalc)
            {
                // only when OldImage properties are unavail/incompatible:
                UpdateGrid(NewValue, this.DataContext as IPingImageViewModel);
            }
        }

        /// <summary>
        /// OldValue is not used. A null NewValue reaches CreateRangeProfileGeometry and clears the
        /// path.
        /// </summary>
        protected virtual void OnRangeDataChanged(IRangeData OldValue, IRangeData NewValue)
        {
            if (this.Image != null)
            {
                CreateRangeProfileGeometry(this.Image, NewValue);
            }
        }

        //Control Access

        public RangeGrid RangeOverlay
        {
            // It exposes the RangeGrid element named in markup.
            get { return this.RangeGrid; }
        }

        /// <summary>
        /// The ring spacing is chosen from the displayed span, which is StopRange minus StartRange
        /// when the overlay trims to the start range. Each limit is inclusive: a span of exactly 5
        /// gives 1, and a span over 150 gives 50. For example, stop 20 and start 12 with trimming
        /// gives 8, so the spacing is 2.
        /// </summary>
        public void UpdateGrid(IImage bvtColorImage, IPingImageViewModel vm)
        {
            if (this.RangeOverlay == null)
            {
                return;
            }

            // A missing image, a missing view model or a null Head leaves the grid unchanged.
            if (bvtColorImage == null || vm == null)   
            {
                return;
            }
            if (vm.Head == null)
            {
                return;
            }

            double range = vm.StopRange.External;
            if (this.RangeOverlay.TrimToStartRange)
            {
                range -= vm.StartRange.External;
            } 
            double diff = range ; 

            if( diff <= 5.0 ) 
            {
                this.RangeOverlay.RangeIncrement = 1.0;
            }
            else if (diff <= 10)
            {
                this.RangeOverlay.RangeIncrement = 2.0;
            }
            else if (diff <= 30)
            {
                this.RangeOverlay.RangeIncrement = 5.0;
            }
            else if (diff <= 100)
            {
                this.RangeOverlay.RangeIncrement = 10.0;
            }
            else if (diff <= 150)
            {
                this.RangeOverlay.RangeIncrement = 25.0;
            }
            else
            {
                this.RangeOverlay.RangeIncrement = 50.0;
            }

            // The increment must be set before the overlay redraws, since the overlay's UpdateGrid
            // runs after it.
            this.RangeOverlay.UpdateGrid(bvtColorImage, vm);
            if (bvtColorImage != null)
            {
                _cachedColorImage = bvtColorImage;
            }
        }


        /// <summary>
        /// The cursor position on PingImage is truncated to integers and passed with Y first and X
        /// second to the image's pixel lookups. Image must be non-null here.
        /// </summary>
        public void GetRangeAndBearing(MouseButtonEventArgs e, out double range, out double bearing)
        {
            Point pt = e.GetPosition(this.PingImage);
            range = this.Image.GetPixelRange((int)pt.Y, (int)pt.X);
            bearing = this.Image.GetPixelRelativeBearing((int)pt.Y, (int)pt.X);
        }
    }
}

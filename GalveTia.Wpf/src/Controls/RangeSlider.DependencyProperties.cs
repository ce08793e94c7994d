/*
 * Declares the RangeSlider's bindable dependency properties. Each one is registered with a default
 * and a static change callback. That callback casts the sender to RangeSlider and passes the old
 * and new values, unboxed to nullables, to a protected virtual On...Changed method. The behaviour
 * and tick settings are copied onto both inner sliders, LowerSlider and UpperSlider, by the
 * handlers here, and a null new value falls back to the registered default. The range, value,
 * visibility, Invert, thumb and tag callbacks land in RangeSlider.cs, which also raises the two
 * value events declared here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Media;

namespace GalveTia.Wpf.Controls
{
    public partial class RangeSlider
    {
        /// <summary>
        /// Delay and Interval are the auto-repeat timing values passed to both inner sliders. The
        /// constructor in RangeSlider.cs replaces the default of 2 with 250 times
        /// SystemParameters.KeyboardDelay, so a keyboard delay setting of 1 gives 250.
        /// </summary>
        [Category("Behaviour"), Bindable(true)]
        public int Delay
        {
            // The fallback 2 repeats the registered default, so the getter and the metadata agree
            // if GetValue ever returns null.
            get { return (int)(GetValue(DelayProperty) ?? 2); }
            set { SetValue(DelayProperty, value); }
        }

        /// <summary>
        /// WPF calls DelayPropertyHandler only when the effective value changes, so while Delay
        /// stays at its default the inner sliders keep their own Delay.
        /// </summary>
        public static readonly DependencyProperty DelayProperty =
            DependencyProperty.Register("Delay", typeof(int), typeof(RangeSlider),
            new UIPropertyMetadata(2, DelayPropertyHandler));

        /// <summary>
        /// Every property here uses this callback shape. The cast skips any DependencyObject that
        /// is not a RangeSlider, and the boxed values are unboxed with as, which yields null
        /// instead of throwing on a type mismatch.
        /// </summary>
        static void DelayPropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnDelayChanged(e.OldValue as int?, e.NewValue as int?);
            }
        }

        /// <summary>
        /// Null maps to the default 2, and the same value is written to both sliders so they share
        /// one timing.
        /// </summary>
        protected virtual void OnDelayChanged(int? OldValue, int? NewValue)
        {
            var value = NewValue ?? 2;
            LowerSlider.Delay = value;
            UpperSlider.Delay = value;
        }

        /// <summary>
        /// Interval works like Delay, with a default of 1 and no override in the constructor.
        /// </summary>
        [Category("Behaviour"), Bindable(true)]
        public int Interval
        {
            get { return (int)(GetValue(IntervalProperty) ?? 1); }
            set { SetValue(IntervalProperty, value); }
        }

        public static readonly DependencyProperty IntervalProperty =
            DependencyProperty.Register("Interval", typeof(int), typeof(RangeSlider),
            new UIPropertyMetadata(1, IntervalPropertyHandler));

        static void IntervalPropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnIntervalChanged(e.OldValue as int?, e.NewValue as int?);
            }
        }

        /// <summary>
        /// Null falls back to 1, the registered default, before both sliders are updated.
        /// </summary>
        protected virtual void OnIntervalChanged(int? OldValue, int? NewValue)
        {
            var value = NewValue ?? 1;
            LowerSlider.Interval = value;
            UpperSlider.Interval = value;
        }

        /// <summary>
        /// Invert mirrors the scale: values are shown as Maximum minus the value, and the two inner
        /// sliders swap which value event and which visibility setting each one carries.
        /// </summary>
        [Category("Behaviour"), Bindable(true)]
        public bool Invert
        {
            get { return (bool)(GetValue(InvertProperty) ?? false); }
            set { SetValue(InvertProperty, value); }
        }

        public static readonly DependencyProperty InvertProperty =
            DependencyProperty.Register("Invert", typeof(bool), typeof(RangeSlider),
            new UIPropertyMetadata(false, InvertPropertyHandler));

        /// <summary>
        /// The target OnInvertChanged lives in RangeSlider.cs, where it resets the visibility of
        /// both sliders.
        /// </summary>
        static void InvertPropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnInvertChanged(e.OldValue as bool?, e.NewValue as bool?);
            }
        }

        /// <summary>
        /// Controls whether the slider that currently stands for the lower value is shown. False
        /// hides it with Visibility.Hidden, so it keeps its layout space.
        /// </summary>
        [Category("Appearance"), Bindable(true)]
        public bool IsLowerValueVisible
        {
            get { return (bool)(GetValue(IsLowerValueVisibleProperty) ?? false); }
            set { SetValue(IsLowerValueVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsLowerValueVisibleProperty =
            DependencyProperty.Register("IsLowerValueVisible", typeof(bool), typeof(RangeSlider),
            new UIPropertyMetadata(false, IsLowerValueVisiblePropertyHandler));

        static void IsLowerValueVisiblePropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnIsLowerValueVisibleChanged(e.OldValue as bool?, e.NewValue as bool?);
            }
        }

        /// <summary>
        /// RangeSlider does not snap anything itself; the flag is only passed down to the inner
        /// sliders.
        /// </summary>
        [Category("Behaviour"), Bindable(true)]
        public bool IsSnapToTickEnabled
        {
            get { return (bool)(GetValue(IsSnapToTickEnabledProperty) ?? false); }
            set { SetValue(IsSnapToTickEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsSnapToTickEnabledProperty =
            DependencyProperty.Register("IsSnapToTickEnabled", typeof(bool), typeof(RangeSlider),
            new UIPropertyMetadata(false, IsSnapToTickEnabledPropertyHandler));

        static void IsSnapToTickEnabledPropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnIsSnapToTickEnabledChanged(e.OldValue as bool?, e.NewValue as bool?);
            }
        }

        /// <summary>
        /// Null counts as false, so both sliders stop snapping.
        /// </summary>
        protected virtual void OnIsSnapToTickEnabledChanged(bool? OldValue, bool? NewValue)
        {
            var value = NewValue ?? false;
            LowerSlider.IsSnapToTickEnabled = value;
            UpperSlider.IsSnapToTickEnabled = value;
        }

        /// <summary>
        /// LargeChange and SmallChange are the step sizes passed to both inner sliders, with
        /// defaults of 1.0 and 0.1.
        /// </summary>
        [Category("Behaviour"), Bindable(true)]
        public double LargeChange
        {
            get { return (double)(GetValue(LargeChangeProperty) ?? 1.0); }
            set { SetValue(LargeChangeProperty, value); }
        }

        public static readonly DependencyProperty LargeChangeProperty =
            DependencyProperty.Register("LargeChange", typeof(double), typeof(RangeSlider),
            new UIPropertyMetadata(1.0, LargeChangePropertyHandler));

        static void LargeChangePropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnLargeChangeChanged(e.OldValue as double?, e.NewValue as double?);
            }
        }

        /// <summary>
        /// The integer literal 1 widens to 1.0, matching the registered default.
        /// </summary>
        protected virtual void OnLargeChangeChanged(double? OldValue, double? NewValue)
        {
            var value = NewValue ?? 1;
            LowerSlider.LargeChange = value;
            UpperSlider.LargeChange = value;
        }

        [Category("Behaviour"), Bindable(true)]
        public double SmallChange
        {
            get { return (double)(GetValue(SmallChangeProperty) ?? 0.1); }
            set { SetValue(SmallChangeProperty, value); }
        }

        public static readonly DependencyProperty SmallChangeProperty =
            DependencyProperty.Register("SmallChange", typeof(double), typeof(RangeSlider),
            new UIPropertyMetadata(0.1, SmallChangePropertyHandler));

        static void SmallChangePropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnSmallChangeChanged(e.OldValue as double?, e.NewValue as double?);
            }
        }

        /// <summary>
        /// Null becomes 0.1, the registered default, for both sliders.
        /// </summary>
        protected virtual void OnSmallChangeChanged(double? OldValue, double? NewValue)
        {
            var value = NewValue ?? 0.1;
            LowerSlider.SmallChange = value;
            UpperSlider.SmallChange = value;
        }

        /// <summary>
        /// Raised from the inner sliders' ValueChanged handlers in RangeSlider.cs. With Invert set
        /// it fires for LowerSlider changes instead of UpperSlider ones, and the event args carry
        /// the inner slider's own values, which are mirrored under Invert.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> UpperValueChanged;

        /// <summary>
        /// LowerValue and UpperValue both default to 10.0, so a new control starts with an empty
        /// range. OnLowerValueChanged and OnUpperValueChanged push the other value whenever the two
        /// would cross in visual coordinates.
        /// </summary>
        [Category("Behaviour"), Bindable(true)]
        public double LowerValue
        {
            get { return (double)(GetValue(LowerValueProperty) ?? 10.0); }
            set { SetValue(LowerValueProperty, value); }
        }

        /// <summary>
        /// No coercion callback is registered, so the order of LowerValue and UpperValue is
        /// enforced only by the change hooks, after the new value is already stored.
        /// </summary>
        public static readonly DependencyProperty LowerValueProperty =
            DependencyProperty.Register("LowerValue", typeof(double), typeof(RangeSlider),
            new UIPropertyMetadata(10.0, LowerValuePropertyHandler));

        /// <summary>
        /// This fires for every change, including changes made by OnUpperValueChanged when it
        /// adjusts LowerValue, and that then re-checks the value against UpperValue.
        /// </summary>
        static void LowerValuePropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnLowerValueChanged(e.OldValue as double?, e.NewValue as double?);
            }
        }

        /// <summary>
        /// Raised for LowerSlider changes normally, and for UpperSlider changes when Invert is set.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> LowerValueChanged;

        /// <summary>
        /// LowerTag and UpperTag are free-form objects. Their change hooks in RangeSlider.cs are
        /// empty, so they only serve consumers that read or bind them.
        /// </summary>
        [Category("Appearance"), Bindable(true)]
        public object LowerTag
        {
            get { return GetValue(LowerTagProperty); }
            set { SetValue(LowerTagProperty, value); }
        }

        public static readonly DependencyProperty LowerTagProperty =
            DependencyProperty.Register("LowerTag", typeof(object), typeof(RangeSlider),
            new UIPropertyMetadata(null, LowerTagPropertyHandler));

        static void LowerTagPropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnLowerTagChanged(e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// Changing Maximum remaps the inner sliders' range through OnMaximumChanged. Under Invert
        /// it also shifts what ConvertToVisual and Convert return for every value, since both
        /// subtract from Maximum.
        /// </summary>
        [Category("Appearance"), Bindable(true)]
        public double Maximum
        {
            get { return (double)(GetValue(MaximumProperty) ?? 100.0); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(RangeSlider),
            new UIPropertyMetadata(100.0, MaximumPropertyHandler));

        static void MaximumPropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnMaximumChanged(e.OldValue as double?, e.NewValue as double?);
            }
        }

        /// <summary>
        /// Minimum sets the sliders' Minimum normally. Under Invert it sets their Maximum instead,
        /// because the mirrored scale runs from 0 up to Maximum minus Minimum.
        /// </summary>
        [Category("Appearance"), Bindable(true)]
        public double Minimum
        {
            get { return (double)(GetValue(MinimumProperty) ?? 0.0); }
            set { SetValue(MinimumProperty, value); }
        }

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(RangeSlider),
            new UIPropertyMetadata(0.0, MinimumPropertyHandler));

        static void MinimumPropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnMinimumChanged(e.OldValue as double?, e.NewValue as double?);
            }
        }

        /// <summary>
        /// Applied identically to both inner sliders.
        /// </summary>
        [Category("Appearance"), Bindable(true)]
        public Orientation Orientation
        {
            get { return (Orientation)(GetValue(OrientationProperty) ?? Orientation.Horizontal); }
            set { SetValue(OrientationProperty, value); }
        }

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(RangeSlider),
            new UIPropertyMetadata(Orientation.Horizontal, OrientationPropertyHandler));

        static void OrientationPropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                // Unboxing to Orientation? lets a null new value fall back to Horizontal in
                // OnOrientationChanged.
                rSlider.OnOrientationChanged(e.OldValue as Orientation?, e.NewValue as Orientation?);
            }
        }

        protected virtual void OnOrientationChanged(Orientation? OldValue, Orientation? NewValue)
        {
            var value = NewValue ?? Orientation.Horizontal;
            LowerSlider.Orientation = value;
            UpperSlider.Orientation = value;
        }

        /// <summary>
        /// ThumbHeight and ThumbWidth are written straight onto the Thumb inside each slider's
        /// PART_Track. They take effect only on thumbs whose template has already been applied when
        /// the value changes.
        /// </summary>
        [Category("Appearance"), Bindable(true)]
        public double ThumbHeight
        {
            get { return (double)(GetValue(ThumbHeightProperty) ?? 20.0); }
            set { SetValue(ThumbHeightProperty, value); }
        }

        public static readonly DependencyProperty ThumbHeightProperty =
            DependencyProperty.Register("ThumbHeight", typeof(double), typeof(RangeSlider),
            new UIPropertyMetadata(20.0, ThumbHeightPropertyHandler));

        static void ThumbHeightPropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnThumbHeightChanged(e.OldValue as double?, e.NewValue as double?);
            }
        }

        /// <summary>
        /// Replaces the template of both inner thumbs; a null value is passed through and assigned
        /// as is.
        /// </summary>
        [Category("Appearance"), Bindable(true)]
        public ControlTemplate ThumbTemplate
        {
            get { return GetValue(ThumbTemplateProperty) as ControlTemplate; }
            set { SetValue(ThumbTemplateProperty, value); }
        }

        public static readonly DependencyProperty ThumbTemplateProperty =
            DependencyProperty.Register("ThumbTemplate", typeof(ControlTemplate), typeof(RangeSlider),
            new UIPropertyMetadata(null, ThumbTemplatePropertyHandler));

        static void ThumbTemplatePropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnThumbTemplateChanged(e.OldValue as ControlTemplate, e.NewValue as ControlTemplate);
            }
        }

        [Category("Appearance"), Bindable(true)]
        public double ThumbWidth
        {
            get { return (double)(GetValue(ThumbWidthProperty) ?? 10.0); }
            set { SetValue(ThumbWidthProperty, value); }
        }

        public static readonly DependencyProperty ThumbWidthProperty =
            DependencyProperty.Register("ThumbWidth", typeof(double), typeof(RangeSlider),
            new UIPropertyMetadata(10.0, ThumbWidthPropertyHandler));

        static void ThumbWidthPropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnThumbWidthChanged(e.OldValue as double?, e.NewValue as double?);
            }
        }

        /// <summary>
        /// TickFrequency, TickPlacement and Ticks are copied to both sliders, so both use the same
        /// tick settings.
        /// </summary>
        [Category("Appearance"), Bindable(true)]
        public double TickFrequency
        {
            get { return (double)(GetValue(TickFrequencyProperty) ?? 1.0); }
            set { SetValue(TickFrequencyProperty, value); }
        }

        public static readonly DependencyProperty TickFrequencyProperty =
            DependencyProperty.Register("TickFrequency", typeof(double), typeof(RangeSlider),
            new UIPropertyMetadata(1.0, TickFrequencyPropertyHandler));

        static void TickFrequencyPropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnTickFrequencyChanged(e.OldValue as double?, e.NewValue as double?);
            }
        }

        protected virtual void OnTickFrequencyChanged(double? OldValue, double? NewValue)
        {
            // Null becomes 1, the registered default.
            var value = NewValue ?? 1;
            LowerSlider.TickFrequency = value;
            UpperSlider.TickFrequency = value;
        }

        [Category("Appearance"), Bindable(true)]
        public TickPlacement TickPlacement
        {
            get { return (TickPlacement)(GetValue(TickPlacementProperty) ?? TickPlacement.None); }
            set { SetValue(TickPlacementProperty, value); }
        }

        public static readonly DependencyProperty TickPlacementProperty =
            DependencyProperty.Register("TickPlacement", typeof(TickPlacement), typeof(RangeSlider),
            new UIPropertyMetadata(TickPlacement.None, TickPlacementPropertyHandler));

        static void TickPlacementPropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnTickPlacementChanged(e.OldValue as TickPlacement?, e.NewValue as TickPlacement?);
            }
        }

        /// <summary>
        /// Null maps to TickPlacement.None, which leaves both sliders without tick marks.
        /// </summary>
        protected virtual void OnTickPlacementChanged(TickPlacement? OldValue, TickPlacement? NewValue)
        {
            var value = NewValue ?? TickPlacement.None;
            LowerSlider.TickPlacement = value;
            UpperSlider.TickPlacement = value;
        }

        [Category("Appearance"), Bindable(true)]
        public DoubleCollection Ticks
        {
            get { return GetValue(TicksProperty) as DoubleCollection; }
            set { SetValue(TicksProperty, value); }
        }

        public static readonly DependencyProperty TicksProperty =
            DependencyProperty.Register("Ticks", typeof(DoubleCollection), typeof(RangeSlider),
            new UIPropertyMetadata(null, TicksPropertyHandler));

        static void TicksPropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnTicksChanged(e.OldValue as DoubleCollection, e.NewValue as DoubleCollection);
            }
        }

        /// <summary>
        /// Both sliders receive NewValue as given, including null. Unlike the other forwarding
        /// handlers, no default is substituted here.
        /// </summary>
        protected virtual void OnTicksChanged(DoubleCollection OldValue, DoubleCollection NewValue)
        {
            LowerSlider.Ticks = NewValue;
            UpperSlider.Ticks = NewValue;
        }

        /// <summary>
        /// UpperValue is the higher end of the range. Its 10.0 fallback matches LowerValue's, so
        /// both ends coincide until one is set.
        /// </summary>
        [Category("Behaviour"), Bindable(true)]
        public double UpperValue
        {
            get { return (double)(GetValue(UpperValueProperty) ?? 10.0); }
            set { SetValue(UpperValueProperty, value); }
        }

        public static readonly DependencyProperty UpperValueProperty =
            DependencyProperty.Register("UpperValue", typeof(double), typeof(RangeSlider),
            new UIPropertyMetadata(10.0, UpperValuePropertyHandler));

        /// <summary>
        /// A change here can in turn set LowerValue through OnUpperValueChanged, which runs
        /// LowerValuePropertyHandler once more.
        /// </summary>
        static void UpperValuePropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnUpperValueChanged(e.OldValue as double?, e.NewValue as double?);
            }
        }

        [Category("Appearance"), Bindable(true)]
        public object UpperTag
        {
            get { return GetValue(UpperTagProperty); }
            set { SetValue(UpperTagProperty, value); }
        }

        public static readonly DependencyProperty UpperTagProperty =
            DependencyProperty.Register("UpperTag", typeof(object), typeof(RangeSlider),
            new UIPropertyMetadata(null, UpperTagPropertyHandler));

        /// <summary>
        /// Reaches the empty OnUpperTagChanged, so nothing in the control reacts to the change.
        /// </summary>
        static void UpperTagPropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rSlider = d as RangeSlider;
            if (rSlider != null)
            {
                rSlider.OnUpperTagChanged(e.OldValue, e.NewValue);
            }
        }

    }
}

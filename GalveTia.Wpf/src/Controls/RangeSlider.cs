/*
 * Implements RangeSlider from two Slider controls, LowerSlider and UpperSlider, created by
 * InitializeComponent; their ValueChanged events are re-raised as LowerValueChanged or
 * UpperValueChanged. The change hooks keep the two values from crossing in visual coordinates,
 * rescale the inner sliders when Minimum or Maximum changes, and reach into each slider's
 * PART_Track to size or re-template its thumb. With Invert set, values are mirrored as Maximum
 * minus the value through ConvertToVisual and Convert. The two sliders then trade roles for events
 * and for the lower-value visibility, which is re-applied after every layout pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GalveTia.Wpf.Controls
{
    public partial class RangeSlider : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first: it creates the sliders that the Delay setting is
        /// forwarded to, and the check after it throws if either slider is missing.
        /// </summary>
        public RangeSlider()
        {
            InitializeComponent();
            LayoutUpdated += RangeSlider_LayoutUpdated;
            // KeyboardDelay ranges from 0 to 3, so this gives 0, 250, 500 or 750.
            Delay = 250 * SystemParameters.KeyboardDelay;

            if (LowerSlider == null || UpperSlider == null)
            {
                throw new InvalidOperationException("RangeSlider.RangeSlider() failed, no upper and lower slider created");
            }

            LowerSlider.ValueChanged += LowerSlider_ValueChanged;
            UpperSlider.ValueChanged += UpperSlider_ValueChanged;

        }

        /// <summary>
        /// Returns null until UpperSlider's template has been applied, because PART_Track is found
        /// only inside an applied template. Callers skip the thumb in that case.
        /// </summary>
        Thumb getUpperThumb()
        {
            if (UpperSlider == null)
            {
                return null;
            }
            if(UpperSlider.Template == null){
                return null;
            }
            var track = UpperSlider.Template.FindName("PART_Track", UpperSlider) as Track;
            if (track != null)
            {
                return track.Thumb;
            }
            return null;
        }

        Thumb getLowerThumb()
        {
            if (LowerSlider == null)
            {
                return null;
            }
            if(LowerSlider.Template == null){
                return null;
            }
            var track = LowerSlider.Template.FindName("PART_Track", LowerSlider) as Track;
            if (track != null)
            {
                return track.Thumb;
            }
            return null;
        }

        /// <summary>
        /// Under Invert the upper slider stands for the lower value, so it is the one shown or
        /// hidden. Hidden keeps its layout slot.
        /// </summary>
        public void SetLowerValueVisibility()
        {
            var visibleSlider = Invert ? UpperSlider : LowerSlider;
            if (IsLowerValueVisible)
            {
                visibleSlider.Visibility = Visibility.Visible;
            }
            else
            {
                visibleSlider.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Re-raises the inner change as the public event for the value this slider currently
        /// represents. The sender stays the inner slider.
        /// </summary>
        void LowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var handler = Invert ? UpperValueChanged : LowerValueChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        void UpperSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var handler = Invert ? LowerValueChanged : UpperValueChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        #region overridden event methods

        /// <summary>
        /// Both sliders are made visible first, because the slider hidden under the previous Invert
        /// state would otherwise stay hidden after the roles swap.
        /// </summary>
        protected virtual void OnInvertChanged(bool? OldValue, bool? NewValue)
        {
            LowerSlider.Visibility = Visibility.Visible;
            UpperSlider.Visibility = Visibility.Visible;

            SetLowerValueVisibility();
        }


        /// <summary>
        /// Repeats SetLowerValueVisibility after every layout pass, so any visibility set elsewhere
        /// on the lower-value slider is overridden to match IsLowerValueVisible.
        /// </summary>
        void RangeSlider_LayoutUpdated(object sender, EventArgs e)
        {
            var visibleSlider = Invert ? UpperSlider : LowerSlider;
            if (IsLowerValueVisible)
            {
                visibleSlider.Visibility = Visibility.Visible;
            }
            else
            {
                visibleSlider.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Uses newValue directly, and a null value hides the slider just as false does.
        /// </summary>
        protected virtual void OnIsLowerValueVisibleChanged(bool? oldValue, bool? newValue)
        {
            var visibleSlider = Invert ? UpperSlider : LowerSlider;

            if (newValue == true)
            {
                visibleSlider.Visibility = Visibility.Visible;
            }
            else
            {
                visibleSlider.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Pushes UpperValue up when LowerValue passes it, comparing in visual coordinates. For
        /// example, without Invert, LowerValue 30 and UpperValue 20 give max 30, so UpperValue
        /// becomes 30. The OnUpperValueChanged that follows finds min 30 equal to LowerValue and
        /// stops.
        /// </summary>
        protected virtual void OnLowerValueChanged(double? oldValue, double? newValue)
        {
            var thisControlUpperValue = ConvertToVisual(UpperValue) ?? 0;
            var thisControlLowerValue = ConvertToVisual(LowerValue) ?? 0;

            var max = Math.Max(thisControlUpperValue, thisControlLowerValue);
            if (max != thisControlUpperValue)
            {
                UpperValue = Convert(max) ?? 0;
            }
            if (Invert)
            {
                SetLowerValueVisibility();
            }
        }

        protected virtual void OnLowerTagChanged(object oldValue,  object newValue) { }

        /// <summary>
        /// With Invert the property already holds NewValue, so ConvertToVisual gives Maximum -
        /// Maximum = 0 for the sliders' Minimum, and Maximum - Minimum for their Maximum.
        /// </summary>
        protected virtual void OnMaximumChanged(double? OldValue, double? NewValue)
        {
            if (Invert)
            {
                LowerSlider.Minimum = ConvertToVisual(NewValue) ?? 0;
                UpperSlider.Minimum = ConvertToVisual(NewValue) ?? 0;
                LowerSlider.Maximum = ConvertToVisual(Minimum) ?? 10;
                UpperSlider.Maximum = ConvertToVisual(Minimum) ?? 10;
            }
            else
            {
                // Without Invert the slider range matches the property, so Maximum 50 makes both
                // sliders end at 50. The value 10 is only the fallback for null.
                LowerSlider.Maximum = ConvertToVisual(NewValue) ?? 10;
                UpperSlider.Maximum = ConvertToVisual(NewValue) ?? 10;
            }
        }

        protected virtual void OnMinimumChanged(double? OldValue, double? NewValue)
        {
            // Under Invert only the sliders' top end changes, to Maximum minus Minimum; for
            // example, Maximum 100 and Minimum 20 give 80.
            if (Invert)
            {
                LowerSlider.Maximum = ConvertToVisual(NewValue) ?? 10;
                UpperSlider.Maximum = ConvertToVisual(NewValue) ?? 10;
            }
            else
            {
                LowerSlider.Minimum = ConvertToVisual(NewValue) ?? 0;
                UpperSlider.Minimum = ConvertToVisual(NewValue) ?? 0;
            }
        }

        /// <summary>
        /// Mirror of OnLowerValueChanged: it pulls LowerValue down when UpperValue drops below it.
        /// For example, UpperValue 20 with LowerValue 30 sets LowerValue to 20.
        /// </summary>
        protected virtual void OnUpperValueChanged(double? oldValue, double? newValue)
        {
            var thisControlUpperValue = ConvertToVisual(UpperValue) ?? 0;
            var thisControlLowerValue = ConvertToVisual(LowerValue) ?? 0;

            var min = Math.Min(thisControlUpperValue, thisControlLowerValue);
            if (min != thisControlLowerValue)
            {
                LowerValue = Convert(min) ?? 0;
            }
            if (!Invert)
            {
                SetLowerValueVisibility();
            }
        }

        protected virtual void OnUpperTagChanged(object oldValue, object newValue) { }

        protected virtual void OnThumbHeightChanged(double? oldValue, double? newValue)
        {
            // Null becomes 0, and negative or NaN heights are ignored, leaving the thumbs as they
            // were.
            var value = newValue ?? 0;
            if (value < 0)
            {
                return;
            }
            if (Double.IsNaN(value))
            {
                return;
            }
            var thumb = getLowerThumb();
            if (thumb != null)
            {
                thumb.Height = value;
            }
            thumb = getUpperThumb();
            if (thumb != null)
            {
                thumb.Height = value;
            }
        }

        protected virtual void OnThumbTemplateChanged(ControlTemplate oldValue, ControlTemplate newValue)
        {
            var thumb = getLowerThumb();
            if (thumb != null)
            {
                thumb.Template = newValue;
            }
            thumb = getUpperThumb();
            if (thumb != null)
            {
                thumb.Template = newValue;
            }
        }

        protected virtual void OnThumbWidthChanged(double? oldValue, double? newValue)
        {
            var value = newValue ?? 0;
            if (value < 0)
            {
                return;
            }
            if (Double.IsNaN(value))
            {
                return;
            }
            var thumb = getLowerThumb();
            if (thumb != null)
            {
                thumb.Width = value;
            }
            thumb = getUpperThumb();
            if (thumb != null)
            {
                thumb.Width = value;
            }
        }

        #endregion

        #region internal methods
        /// <summary>
        /// Maps a property value to slider coordinates: unchanged without Invert, otherwise Maximum
        /// minus the value, so 30 with Maximum 100 becomes 70. Only a boxed double converts; any
        /// other object yields null, and callers fall back to their own defaults.
        /// </summary>
        internal double? ConvertToVisual(object value)
        {
            var valueD = value as double?;
            if (valueD == null || !Invert)
            {
                return valueD;
            }
            return Maximum - valueD.Value;
        }

        /// <summary>
        /// Maps a visual value back to a property value, clamped to Minimum..Maximum only under
        /// Invert. For example, Maximum 100, Minimum 20 and visual 90 give 10, which is clamped up
        /// to 20.
        /// </summary>
        internal double? Convert(object value)
        {
            var valueD = value as double?;
            if (valueD == null || !Invert)
            {
                return valueD;
            }
            var newValueD = Maximum - valueD.Value;
            return newValueD < Minimum ? Minimum : newValueD > Maximum ? Maximum : newValueD;
        }
        #endregion
    }
}

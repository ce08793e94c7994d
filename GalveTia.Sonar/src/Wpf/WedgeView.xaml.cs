/*
 * Hosts a PingImageView and passes on its image, overlay grid and click-to-range/bearing
 * conversion. It also copies the ShowDetectionLine property into the Tag of
 * ShowDetectionLineProxy, once at construction and again on each change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using GalveTia.Sonar.Interfaces;

namespace GalveTia.Sonar.Wpf
{
    public partial class WedgeView : UserControl
    {
        public WedgeView()
        {
            InitializeComponent();
            // Gives the element named context the control's own name scope, so name lookups made
            // from inside it resolve against this control's names.
            NameScope.SetNameScope(context, NameScope.GetNameScope(this));
            // Seeds the proxy with the current value, false by default, because the change handler
            // runs only when the value changes.
            ShowDetectionLineProxy.Tag = ShowDetectionLine;
        }

        public static readonly DependencyProperty ShowDetectionLineProperty =
            DependencyProperty.Register("ShowDetectionLine", typeof(bool), typeof(WedgeView), new UIPropertyMetadata(false, ShowDetectionLinePropertyHandler));

        public bool ShowDetectionLine
        {
            get { return (bool)GetValue(ShowDetectionLineProperty); }
            set { SetValue(ShowDetectionLineProperty, value); }
        }

        /// <summary>
        /// The cast guard skips any object that is not a WedgeView.
        /// </summary>
        private static void ShowDetectionLinePropertyHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WedgeView view = d as WedgeView;
            if (view != null)
            {
                view.ShowDetectionLineProxy.Tag = e.NewValue;
            }
        }

        public IImage Image
        {
            get 
            {
                return PingImageView.Image;
            }
        }
        
        public void GetRangeAndBearing(System.Windows.Input.MouseButtonEventArgs e, out double range, out double bearing)
        {
            PingImageView.GetRangeAndBearing(e, out range, out bearing);
        }
                
        public Grid PingOverlay
        {
            get { return PingImageView.Overlay; }
        }
        
        public PingImageView ImageView
        {
            get
            {
                // Runs a layout pass first, so the caller gets a view with up-to-date sizes.
                PingImageView.UpdateLayout();
                return PingImageView;
            }
        }
    }
}

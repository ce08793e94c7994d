/*
 * Drives a sonar controller's playback from buttons and a slider. Setting Controller subscribes to
 * its PingReceived event and sizes the slider to the ping count. Each received ping then moves the
 * slider and counter on the UI thread, unless the user is dragging. Play buttons pause the
 * controller and restart it at a signed speed; step buttons and slider drops pause it and request
 * one ping. PlayState, bindable two-way, reports the latest action, and ExportStart/ExportStop
 * hold an ordered ping range.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GalveTia.Sonar.Interfaces;

namespace GalveTia.Sonar.Wpf
{
    /// <summary>
    /// Plays a sonar controller: play, pause, fast forward and reverse, ping by ping, and a slider
    /// over the pings; marks the range of pings to export. PlayState tells what it is doing.
    /// </summary>
    public partial class PlaybackBarControl : UserControl
    {
        /// <summary>
        /// Speed given to PlayAtSpeed for fast forward; negated for fast reverse.
        /// </summary>
        private const int FastSpeed = 4;

        /// <summary>
        /// Any change of Controller runs OnControllerChanged, which moves the ping handler from the
        /// old controller to the new one.
        /// </summary>
        public static readonly DependencyProperty ControllerProperty = DependencyProperty.Register("Controller",
            typeof(ISonarController), typeof(PlaybackBarControl), new PropertyMetadata(null, (d, e) => ((PlaybackBarControl)d).OnControllerChanged(e)));

        /// <summary>
        /// Binds two-way by default so a bound view model sees the state the buttons set; starts as
        /// NoController.
        /// </summary>
        public static readonly DependencyProperty PlayStateProperty = DependencyProperty.Register("PlayState",
            typeof(SonarPlayState), typeof(PlaybackBarControl), new FrameworkPropertyMetadata(SonarPlayState.NoController, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public PlaybackBarControl()
        {
            InitializeComponent();
        }

        public ISonarController Controller
        {
            get { return (ISonarController)GetValue(ControllerProperty); }
            set { SetValue(ControllerProperty, value); }
        }

        public SonarPlayState PlayState
        {
            get { return (SonarPlayState)GetValue(PlayStateProperty); }
            set { SetValue(PlayStateProperty, value); }
        }

        /// <summary>
        /// The first and last ping to export.
        /// </summary>
        public double ExportStart { get; private set; }
        public double ExportStop { get; private set; }

        private void OnControllerChanged(DependencyPropertyChangedEventArgs e)
        {
            var old = e.OldValue as ISonarController;
            if (old != null)
            {
                // Unsubscribing first stops a replaced controller from still pushing its pings
                // into this bar.
                old.PingReceived -= Controller_PingReceived;
            }
            var controller = e.NewValue as ISonarController;
            PlayState = controller == null ? SonarPlayState.NoController : SonarPlayState.Playing;
            // The whole bar is disabled with no controller or with a sonar that is not a file.
            IsEnabled = controller != null && controller.Sonar.IsFile;
            if (controller != null)
            {
                controller.PingReceived += Controller_PingReceived;
                // With 0 pings, PingCount - 1 is -1, so Max keeps the maximum at 0; 100 pings give
                // a slider of 0..99.
                PingSlider.Maximum = Math.Max(0, controller.PingCount - 1);
                // A new controller resets the export range to the whole ping span.
                ExportStart = 0;
                ExportStop = PingSlider.Maximum;
                ShowExportRange();
            }
        }

        /// <summary>
        /// May run off the UI thread, so the number is read here and the controls are only touched
        /// through the Dispatcher.
        /// </summary>
        private void Controller_PingReceived(object sender, PingEventArgs e)
        {
            int number = e.Ping.PingNumber;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // While the user holds the thumb it is not moved, so a drag is not pulled back;
                // the counter text still updates.
                if (!PingSlider.IsMouseCaptureWithin)
                {
                    PingSlider.Value = number;
                }
                PingText.Text = number + " / " + PingSlider.Maximum;
            }));
        }

        private void Play(int speed, SonarPlayState state)
        {
            var controller = Controller;
            if (controller == null)
            {
                return;
            }
            // A running controller is paused before PlayAtSpeed; an already paused one goes
            // straight to the new speed.
            if (!controller.IsPaused)
            {
                controller.Pause();
            }
            controller.PlayAtSpeed(speed);
            PlayState = state;
        }

        private void ShowPing(int number)
        {
            var controller = Controller;
            if (controller == null)
            {
                return;
            }
            controller.Pause();
            // Clamps to 0..PingCount-1: stepping back from 0 gives -1, which becomes 0; with 100
            // pings, 100 becomes 99.
            number = Math.Max(0, Math.Min(number, controller.PingCount - 1));
            controller.PingIndex = number;
            controller.GetPing(number, null);
            PlayState = SonarPlayState.PlayingFrameByFrame;
        }

        private void Play_Click(object sender, RoutedEventArgs e) { Play(1, SonarPlayState.Playing); }
        private void FastForward_Click(object sender, RoutedEventArgs e) { Play(FastSpeed, SonarPlayState.FastForward); }
        private void FastReverse_Click(object sender, RoutedEventArgs e) { Play(-FastSpeed, SonarPlayState.FastReverse); }
        /// <summary>
        /// Steps are relative to the slider, which tracks the last received ping, so they move from
        /// the ping shown.
        /// </summary>
        private void StepBack_Click(object sender, RoutedEventArgs e) { ShowPing((int)PingSlider.Value - 1); }
        private void StepForward_Click(object sender, RoutedEventArgs e) { ShowPing((int)PingSlider.Value + 1); }
        private void PingSlider_DragCompleted(object sender, DragCompletedEventArgs e) { ShowPing((int)PingSlider.Value); }

        private void Pause_Click(object sender, RoutedEventArgs e)
        {
            if (Controller != null)
            {
                Controller.Pause();
                PlayState = SonarPlayState.Pause;
            }
        }

        private void ExportStart_Click(object sender, RoutedEventArgs e)
        {
            // Min with ExportStop keeps start <= stop: a start chosen past the stop is set to the
            // stop.
            ExportStart = Math.Min(PingSlider.Value, ExportStop);
            ShowExportRange();
        }

        private void ExportStop_Click(object sender, RoutedEventArgs e)
        {
            // Max with ExportStart keeps stop >= start in the same way.
            ExportStop = Math.Max(PingSlider.Value, ExportStart);
            ShowExportRange();
        }

        private void ShowExportRange()
        {
            ExportRange.Text = ExportStart + " - " + ExportStop;
        }
    }
}

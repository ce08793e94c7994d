/*
 * Code-behind for the main viewer window: it wires toolbar toggle buttons, popups, hotkeys,
 * drag-and-drop and window lifetime to the ProViewerViewModel taken from the XAML DataContext.
 * Exports follow one path: a button handler asks for a file name, StartExport locks the UI, saves
 * the playback state, seeks to the range start and attaches OnImageUpdated_WhenExportingVideo. It
 * then runs the chosen start action, either ExportVideo or a .son recording, and plays at speed 1.
 * Each received ping then goes through the range check. The first ping outside the range ends the
 * export and restores playback and the UI. Video frames are captured on the UI thread through
 * AddVideoFrame while _videoCreator is non-null. A command-line test script can open a .son file
 * after the content first renders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;

using GalveTia.Sonar.Model;
using GalveTia.Unit.Attributes;
using GalveTia.Wpf;
using GalveTia.Wpf.Commands;
using GalveTia.Wpf.Helpers;
using ProViewer4.DomainModels;
using ProViewer4.ViewModels;
using ProViewer4.Properties;

using Microsoft.Win32;
using GalveTia.Sonar.Wpf;
using GalveTia.Sonar.FENBETO;
using GalveTia.Sonar.Interfaces;
using System.Threading.Tasks;


namespace ProViewer4
{
    // Interaction logic for MainWindow.xaml
    [UnitContainer]
    public partial class MainWindow : Window
    {
        // protected methods...

        public MainWindow( )
        {
            // Any failure during setup is written to the application trace, flushed so it is not
            // lost, and the window closes instead of showing half-built.
            try
            {
                InitializeComponent( );

                // The view model is created by the XAML, so it can only be read after
                // InitializeComponent; every handler below relies on this field.
                _applicationViewModel = (ProViewerViewModel)DataContext;
                // Binds the range overlay's TrimToStartRange to the view model's
                // TrimRangeGridToStartRange, so the overlay follows that setting without code
                // here.
                PingImageControl.ImageView.RangeOverlay.SetBinding( RangeGrid.TrimToStartRangeProperty, new System.Windows.Data.Binding( "TrimRangeGridToStartRange" ) { Source = _applicationViewModel } );
                ContentRendered += OnContentRendered;

                // MouseDown bubbles up to the window. Marking it handled inside a popup stops the
                // window-level handlers below, so a click inside the popup keeps it open and a
                // click anywhere else collapses it.
                SettingsWindow.MouseDown += ( s, e ) => e.Handled = true;
                MouseDown += ( s, e ) => SettingsWindow.Visibility = Visibility.Collapsed;

                ConnectWindow.MouseDown += ( s, e ) => e.Handled = true;
                MouseDown += ( s, e ) => ConnectWindow.Visibility = Visibility.Collapsed;

                // ExportSettings is collapsed by OnMouseDown_MainWindow instead of a lambda, but
                // the same handled flag keeps clicks inside it from closing it.
                ExportSettings.MouseDown += ( s, e ) => e.Handled = true;

                MouseDown += OnMouseDown_MainWindow;

                Closing += OnClosing;

                // Builds a button group from the buttons in ToggleButtonPanel, then takes
                // FreezeButton out, so FreezeButton is left out of the group's handling.
                _ButtonGroup = ToggleButtonGroup.CreateGroup( ToggleButtonPanel );
                _ButtonGroup.Remove( FreezeButton );
            }
            catch ( Exception e )
            {
                var app = (IApp)Application.Current;
                app.ProViewerTrace.TraceException( e );
                app.ProViewerTrace.Flush( );
                Close( );
            }
        }

        // properties...

        private const double _rotationIncrement = 10.0;

        /// <summary>
        /// Predicates that test one mouse button's pressed state on a mouse event.
        /// </summary>
        private Func<MouseEventArgs, bool> LeftButtonPressed = ( MouseEventArgs e ) => e.LeftButton == MouseButtonState.Pressed;
        private Func<MouseEventArgs, bool> RightButtonPressed = ( MouseEventArgs e ) => e.RightButton == MouseButtonState.Pressed;
        private Func<MouseEventArgs, bool> MiddleButtonPressed = ( MouseEventArgs e ) => e.MiddleButton == MouseButtonState.Pressed;

        /// <summary>
        /// The visual that is rendered into each video frame; ExportVideo sets it to either the
        /// whole ping control or only its image view.
        /// </summary>
        private Visual _FrameSource = null;
        private Cursor _measureCursor = null;
        private Cursor _rotateCursor = null;
        private Cursor _zoomCursor = null;
        /// <summary>
        /// Non-null only while a video export is writing. AddVideoFrame and the range check both
        /// test it to decide whether a frame or the file close still belongs to a running export.
        /// </summary>
        private VideoCreator _videoCreator = null;
        private GalveTia.Wpf.Helpers.ToggleButtonGroup _ButtonGroup;
        /// <summary>
        /// Playback state saved by StartExport and put back when the export range ends, so the
        /// user's realtime mode, pause state and speed survive the forced speed-1 playback.
        /// </summary>
        private bool _wasPlaybackInRealtimeBeforeExport = false;
        private bool _pauseBeforeExport = false;
        private int _speedBeforeExport = 1;

        private ProViewerViewModel _applicationViewModel;

        public object Overlay { get; set; }

        public ProViewerViewModel ApplicationViewModel
        {
            get { return _applicationViewModel; }
        }

        /// <summary>
        /// Loads the cursor from a FrameworkElement resource on first use and caches it. When the
        /// resource is missing a warning is traced and null is returned, so the lookup is retried
        /// on the next call.
        /// </summary>
        public Cursor MeasureCursor
        {
            get
            {
                if( _measureCursor == null )
                {
                    var resource = Resources[ "MeasureCursor" ] as FrameworkElement;
                    if ( resource != null )
                    {
                        _measureCursor = resource.Cursor;
                    }
                    else
                    {
                        Trace.TraceWarning( "Unable to get MeasureCursor resource!" );
                    }
                }
                return _measureCursor;
            }
        }

        /// <summary>
        /// Same lazy lookup as MeasureCursor, but a missing resource is traced at information level
        /// rather than as a warning.
        /// </summary>
        public Cursor RotateCursor
        {
            get
            {
                if( _rotateCursor == null )
                {
                    var resource = Resources[ "RotateCursor" ] as FrameworkElement;
                    if ( resource != null )
                    {
                        _rotateCursor = resource.Cursor;
                    }
                    else
                    {
                        Trace.TraceInformation( "Unable to get RotateCursor resource!" );
                    }
                }
                return _rotateCursor;
            }
        }

        /// <summary>
        /// Same lazy lookup and caching as MeasureCursor, for the zoom cursor resource.
        /// </summary>
        public Cursor ZoomCursor
        {
            get
            {
                if( _zoomCursor == null )
                {
                    var resource = Resources[ "ZoomCursor" ] as FrameworkElement;
                    if ( resource != null )
                    {
                        _zoomCursor = resource.Cursor;
                    }
                    else
                    {
                        Trace.TraceWarning( "Unable to get ZoomCursor resource!" );
                    }
                }
                return _zoomCursor;
            }
        }

        /// <summary>
        /// Each get returns a new RelayCommand, so the hotkey binding keeps the instance created in
        /// SetupHotkeys.
        /// </summary>
        public ICommand RotatePingForward
        {
            get
            {
                return new RelayCommand( ( ) =>
                    {
                        var wedgeViewModel = App.ApplicationViewModel.Wedge;
                        // Starting from the current Rotation makes the step relative to what is
                        // shown: with Rotation 30 the image angle becomes 30 and then 40. Fixed is
                        // checked afterward.
                        wedgeViewModel.ImageAngle = wedgeViewModel.Rotation;
                        wedgeViewModel.ImageAngle += _rotationIncrement;
                        Fixed.IsChecked = true;
                    }
                );
            }
        }

        public ICommand RotatePingBackward
        {
            get
            {
                return new RelayCommand( ( ) =>
                    {
                        var wedgeViewModel = App.ApplicationViewModel.Wedge;
                        // Mirror of RotatePingForward: with Rotation 30 the image angle becomes 30
                        // and then 20.
                        wedgeViewModel.ImageAngle = wedgeViewModel.Rotation;
                        wedgeViewModel.ImageAngle -= _rotationIncrement;
                        Fixed.IsChecked = true;
                    }
                );
            }
        }

        /// <summary>
        /// Wraps the JPEG snapshot routine; bound to Ctrl+S in SetupHotkeys.
        /// </summary>
        public ICommand SnapshotCommand
        {
            get
            {
                return new RelayCommand( SavePingWedgeViewToImageOnDisk );
            }
        }

        public ICommand ResetView
        {
            get
            {
                 // Unchecking the tool buttons fires their Unchecked handlers, which turn
                 // measurement and zoom off and restore the arrow cursor, before the wedge zoom is
                 // reset.
                 return new RelayCommand( ( ) =>
                    {
                         ConnectWindow.Visibility = Visibility.Collapsed;
                         MeasureButton.IsChecked = false;
                         ZoomButton.IsChecked = false;
                         RotateButton.IsChecked = false;
                         _applicationViewModel.Wedge.ResetZoom( );
                    }
                );
            }
        }

        // private methods...

        private void AddVideoFrame( object sender, ImageEventArgs e )
        {
            // This handler stays subscribed only while a video export runs. A null creator means
            // the export has closed and the frame is dropped, here or when the queued capture runs.
            if ( _videoCreator == null )
            {
                return;
            }
      
            Action addFrameOnUiThread = ( ) =>
            {
                // The field is read again when the queued action runs, because the range check may
                // have cleared it in between.
                var videoCreator = _videoCreator;
                if ( videoCreator == null )
                {
                    return;
                }
                // The frame is taken from the current visual at the moment the action runs on the
                // UI thread, not at the moment the ping arrived.
                videoCreator.CurrentFrame = _FrameSource;
                videoCreator.AddFrame( );
            };

            addFrameOnUiThread.ScheduleOnUiThread( );
        }

        private void OnChecked_ConnectToSonarButton( object sender, RoutedEventArgs e )
        {
            // Only one of the connect, settings and rotate popups is meant to be visible, so the
            // other two are collapsed here.
            SettingsWindow.Visibility = Visibility.Collapsed;
            RotateWindow.Visibility = Visibility.Collapsed;
            // The button's bottom-left corner is mapped into gridMain coordinates so the popup
            // opens just below the button. A button 30 high at grid position (200, 10) gives an
            // offset of (200, 40).
            var sp = ConnectToSonarButton.TranslatePoint( new Point( 0, ConnectToSonarButton.ActualHeight ), gridMain );
            ConnectWindow.RenderTransform = new TranslateTransform( sp.X, sp.Y );
        }

        private void OnChecked_ExportButton( object sender, RoutedEventArgs e )
        {
            // Same placement as the connect popup: directly under the export button, in gridMain
            // coordinates.
            var sp = ExportButton.TranslatePoint( new Point( 0, ExportButton.ActualHeight ), gridMain );
            ExportSettings.RenderTransform = new TranslateTransform( sp.X, sp.Y );
        }

        private void OnChecked_MeasureButton( object sender, RoutedEventArgs e )
        {
            // Turning measurement on also switches the window cursor; the cursor may be null if
            // the resource could not be found.
            _applicationViewModel.Wedge.MeasurementEnabled = true;
            Cursor = MeasureCursor;
        }

        private void OnUnchecked_MeasureButton( object sender, RoutedEventArgs e )
        {
            Cursor = Cursors.Arrow;
            _applicationViewModel.Wedge.MeasurementEnabled = false;
        }

        private void OnChecked_RecordButton( object sender, RoutedEventArgs e )
        {
            // Recording from this button happens only for a connected network sonar; the null file
            // name differs from the subset export, which passes the chosen path.
            if ( _applicationViewModel.IsNetworkSonarConnected )
            {
                _applicationViewModel.SaveSonarStart( null );
            }
        }

        private void OnUnchecked_RecordButton( object sender, RoutedEventArgs e )
        {
            if ( _applicationViewModel.IsNetworkSonarConnected )
            {
                // Stops a recording started by the checked handler, under the same connection
                // condition.
                _applicationViewModel.saveSonStop( );
            }
        }

        private void OnChecked_RotateButton( object sender, RoutedEventArgs e )
        {
            Cursor = RotateCursor;
            // Positions the rotate popup under its button like the other popups; the cursor change
            // marks rotate mode.
            var sp = RotateButton.TranslatePoint( new Point( 0, RotateButton.ActualHeight ), gridMain );
            RotateWindow.RenderTransform = new TranslateTransform( sp.X, sp.Y );
        }

        private void OnUnchecked_RotateButton( object sender, RoutedEventArgs e )
        {
            Cursor = Cursors.Arrow;
        }

        private void OnChecked_SettingsButton( object sender, RoutedEventArgs e )
        {
            var sp = SettingsButton.TranslatePoint( new Point( 0, SettingsButton.ActualHeight ), gridMain );
            SettingsWindow.RenderTransform = new TranslateTransform( sp.X, sp.Y );
            // The popup is capped at the space left in gridMain below and to the right of its
            // corner. In an 800 by 600 grid with the corner at (100, 50), it may be at most 700
            // wide and 550 high.
            SettingsWindow.MaxHeight = gridMain.ActualHeight - sp.Y;
            SettingsWindow.MaxWidth = gridMain.ActualWidth - sp.X;
        }

        private void OnChecked_ZoomButton( object sender, RoutedEventArgs e )
        {
            // Zoom mode is a view-model flag; the cursor is only a visual cue and is reset on
            // uncheck.
            _applicationViewModel.Wedge.ZoomEnabled = true;
            Cursor = ZoomCursor;
        }

        private void OnUnchecked_ZoomButton( object sender, RoutedEventArgs e )
        {
            _applicationViewModel.Wedge.ZoomEnabled = false;
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Exports the chosen ping range as a new .son recording. A cancelled dialog leaves
        /// everything unchanged because the method returns before StartExport.
        /// </summary>
        private void OnClick_ExportSubsetButton( object sender, RoutedEventArgs e )
        {
            var sfd = new SaveFileDialog( );
            sfd.FileName = DateStringGenerator.generate( ".son" );
            sfd.DefaultExt = ".son";
            sfd.Filter = "SON Files (.son)|*.son";

            bool? val = sfd.ShowDialog( );
            string filename = "";
            if ( val.HasValue && val.Value )
            {
                filename = sfd.FileName;
            }
            else
            {
                return;
            }
            // Lifts the record size limit so the subset is not split or cut by size. The range
            // check puts Settings.Default.MaxFileSize back when the range ends.
            _applicationViewModel.MaxRecordFileSizeMb = double.PositiveInfinity;
            StartExport( ( ) => _applicationViewModel.SaveSonarStart( filename ) );
        }

        private void OnClick_ExportVideoButton( object sender, RoutedEventArgs e )
        {
            OnClick_Export( false );
        }

        private void OnClick_ExportOverlayButton( object sender, RoutedEventArgs e )
        {
            OnClick_Export( true );
        }

        /// <summary>
        /// Shared by both video buttons; overlay true captures the whole ping control with its
        /// annotations, false only the image view.
        /// </summary>
        private void OnClick_Export( bool overlay )
        {
            // The range is read before the modal dialog, so ExportVideo gets the values shown when
            // the button was pressed.
            var exportStartPing = (int)PlaybackBar.ExportStart;
            var exportStopPing = (int)PlaybackBar.ExportStop;

            var sfd = new SaveFileDialog( );
            sfd.FileName = DateStringGenerator.generate( ".avi" );
            sfd.DefaultExt = ".avi";
            sfd.Filter = "AVI Files (.avi)|*.avi";

            bool? val = sfd.ShowDialog( );
            string filename = "";
            if ( val.HasValue && val.Value )
            {
                filename = sfd.FileName;
            }
            else
            {
                return;
            }

            // ExportVideo runs inside the GetPing callback in StartExport, after the range check
            // is attached and before playback resumes.
            StartExport( ( ) => ExportVideo( filename, exportStartPing, exportStopPing, overlay ) );
        }

        private void StartExport( Action whenStarted )
        {
            // The run controller drives playback; every change made here is undone in
            // OnImageUpdated_WhenExportingVideo.
            var controller = _applicationViewModel.MainModel.SonarRun;

            // Disable UI elements which may change the state of the sonar
            PlaybackBar.IsEnabled = false;
            ButtonPanel.IsEnabled = false;
            PingImageControl.IsEnabled = false;

            // Turn off measurement because the measurement points/lines get re-aligned to the seafloor
            // when we start playing back in real time. 
            MeasureButton.IsChecked = false;

            // Save the playback settings so we can restore them when we're done with export
            var exportStartPing = (int)PlaybackBar.ExportStart;
            // These three values must be saved before Pause below, or the saved pause state would
            // always be true.
            _wasPlaybackInRealtimeBeforeExport = controller.IsRealTime;
            _pauseBeforeExport = controller.IsPaused;
            _speedBeforeExport = controller.PingSpeed;

            // Set the controller to the ping that we want to start the export
            controller.Pause( );
            // The rest runs only once the start ping has been fetched, so playback is positioned
            // on the range start before recording or frame capture begins.
            controller.GetPing( exportStartPing, ( ) =>
            {
                controller.IsRealTime = false;
                controller.PingIndex = exportStartPing;

                // The range check is attached before whenStarted, so it runs ahead of a video
                // export's AddVideoFrame, which then queues no frame for the ping that ends the range.
                App.ApplicationViewModel.MainModel.Sonar.ImageDataReceived += OnImageUpdated_WhenExportingVideo;
                whenStarted( );

                // Play through the buffer at real-time speed up to the end of our export range
                // Since we're already respecting the estimated real-time speed of the sonar 
                // we'll set the speed to 1 so we're not adversely affected by the user's settings
                // The handler is attached before playback resumes, so the first played ping
                // already goes through the range check.
                controller.PlayAtSpeed( 1 );
            } );
        }

        /// <summary>
        /// Shutdown order: the pan-tilt unit is stopped and closed, and the method blocks until it
        /// reports closed. Only then are settings saved, the network stream stopped and the view
        /// model asked to stop without blocking.
        /// </summary>
        private void OnClosing( object sender, CancelEventArgs e )
        {
            if ( _applicationViewModel.IsPanTiltConnected )
            {
                _applicationViewModel.PT.StopCommand.Execute( null );
                _applicationViewModel.PT.Close.Execute( null );
                _applicationViewModel.PT.WaitForClosed( );
            }
            _applicationViewModel.SaveSettings( );
            _applicationViewModel.NetworkInterface.Stop( );
            _applicationViewModel.StopNonBlocking( );
        }

        /// <summary>
        /// Runs after the first render; the view model is null only if the constructor failed
        /// before reading DataContext.
        /// </summary>
        [UnitFactory( "Distance" )]
        private void OnContentRendered( object sender, EventArgs e )
        {
            if ( _applicationViewModel != null )
            {
                // The test script runs only when App.TestScript has entries; RunTestScript itself
                // reads the command-line options.
                if ( App.TestScript.Count > 0 )
                {
                    RunTestScript();
                }
            }
        }

        /// <summary>
        /// Dragging files shows an accepting effect and anything else is refused. Leaving Handled
        /// false lets other handlers on the route see the event too.
        /// </summary>
        private void OnFileDragOver( object sender, DragEventArgs e )
        {
            if ( e.Data.GetDataPresent( DataFormats.FileDrop ) )
            {
                e.Effects = DragDropEffects.All;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = false;
        }

        private void OnFileDrop( object sender, DragEventArgs e )
        {
            if ( e.Data.GetDataPresent( DataFormats.FileDrop ) )
            {
                // Only the first dropped path is used; any further files are ignored.
                var sonPath = (string[])e.Data.GetData( DataFormats.FileDrop );
                string ext = Path.GetExtension(sonPath[0]);
                // Case-insensitive compare, so ".SON" and ".Son" are accepted as well.
                bool is_son_file = string.Compare(ext, ".son", /* ignore case */ true) == 0;
                if (!is_son_file)
                {
                    App.The.Interlocution.NotifyUserOfError(
                        "Only .son files may be opened with ProViewer"
                        );
                    return;
                }
                string viaDrop = sonPath[0];
                // A path that does not exist is ignored without a message. OpenSonarFile runs on a
                // task-pool thread rather than on the UI thread.
                if ( File.Exists(viaDrop) )
                {
                    Action open = (() => _applicationViewModel.OpenSonarFile(viaDrop));
                    var task = new Task(open);
                    task.Start();
                }
            }
        }

        private void OnImageUpdated( object sender, ImageEventArgs e )
        {
        }

        private void OnImageUpdated_WhenExportingVideo( object sender, ImageEventArgs e )
        {
            // Attached by StartExport for both video and subset exports; it is the only place that
            // ends an export.
            var controller = _applicationViewModel.MainModel.SonarRun;

            // When the number of pings in the sonar buffer reaches our stop ping
            // we'll stop encoding and shutdown our video writer
            if ( controller.IsPaused )
            {
                return;
            }

            // The range is read again for every ping. With start 100 and stop 400, pings 100 to
            // 399 continue, and ping 400, or any ping below 100, ends the export.
            var exportStart = (int)PlaybackBar.ExportStart;
            var exportStop = (int)PlaybackBar.ExportStop;
            var num = e.Ping.PingNumber;
            if ( num < exportStart || num >= exportStop )
            {
                // A live _videoCreator marks a video export. Otherwise this handler was attached
                // by a subset export, which is ended by stopping the .son recording.
                // The field is cleared first, so a capture that runs later drops its frame. The
                // file is closed on the UI thread, after every capture queued before it.
                if ( _videoCreator != null )
                {
                    var videoCreator = _videoCreator;
                    _videoCreator = null;
                    App.ApplicationViewModel.MainModel.Sonar.ImageDataReceived -= AddVideoFrame;
                    Action closeVideo = ( ) => videoCreator.Close( );
                    closeVideo.ScheduleOnUiThread( );
                }
                else
                {
                    _applicationViewModel.saveSonStop( );
                }

                // Unfortunately, it seems that we need to make sure to invoke this from the same thread for
                // which we added it.  
                Action removeMe = ( ) => App.ApplicationViewModel.MainModel.Sonar.ImageDataReceived -= OnImageUpdated_WhenExportingVideo;
                removeMe( );

                // Restores the state saved in StartExport: realtime mode first, then either pause
                // or the previous speed.
                controller.IsRealTime = _wasPlaybackInRealtimeBeforeExport;
                if ( _pauseBeforeExport )
                {
                    controller.Pause( );
                }
                else
                {
                    controller.PlayAtSpeed( _speedBeforeExport );
                }
                // Puts back the size limit that a subset export lifted to infinity; a video export
                // only writes the same setting back again.
                _applicationViewModel.MaxRecordFileSizeMb = Settings.Default.MaxFileSize;

                // Re-enable UI elements that affect the state of the sonar
                Action updateUI = ( ) =>
                        {
                            // ShowLogo was switched on for the video frames by ExportVideo and is
                            // switched off here along with re-enabling the controls.
                            PingImageControl.ImageView.ShowLogo = false;
                            PlaybackBar.IsEnabled = true;
                            PingImageControl.IsEnabled = true;
                            ButtonPanel.IsEnabled = true;
                        };
                updateUI.InvokeOnUiThread( );
            }
        }

        private void OnLoaded_MainWindow( object sender, RoutedEventArgs e )
        {
            // Hotkeys are bound first. Then settings load, the global view model before this
            // window's own. GPS configurations are added last.
            SetupHotkeys( );
            App.GlobalApplicationViewModel.LoadSettings( );
            _applicationViewModel.LoadSettings( );

            try
            {
                // A deserialization failure is only traced; no configuration is added then. If
                // AddNavConfig fails partway, the configurations added before it stay.
                var gpsViewModels = ProViewerViewModel.DeserializeGpsViewModels( App.ApplicationViewModel.SerializedGpsConfigurations );
                foreach ( var gpsViewModel in gpsViewModels )
                {
                    _applicationViewModel.AddNavConfig( gpsViewModel );
                }
            }
            catch ( Exception exception )
            {
                Trace.TraceWarning( "Failed to deserialize GPS configurations from XML", exception.ToString( ) );
            }
        }

        private void OnMouseDown_MainWindow( object sender, MouseButtonEventArgs e )
        {
            // Clicks that reach the window collapse the export popup; clicks inside it were marked
            // handled in the constructor.
            ExportSettings.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The InputBinding maps the key gesture to the command. The optional handler registers a
        /// CommandBinding so the window itself handles Executed for that command.
        /// </summary>
        private void AddHotkey( ICommand command, KeyGesture g, Action<object, ExecutedRoutedEventArgs> handler = null )
        {
            InputBinding input_binding = new InputBinding( command, g );
            InputBindings.Add( input_binding );

            if ( handler != null )
            {
                var commandBinding = new CommandBinding( command );
                ExecutedRoutedEventHandler executedHandler = new ExecutedRoutedEventHandler( handler.Invoke );
                commandBinding.Executed += executedHandler;
                CommandBindings.Add( commandBinding );
            }
        }

        private void ExportVideo( string path, int start, int stop, bool overlay )
        {
            // Both range ends are fetched from the current head to get their time stamps for the
            // frame rate.
            var startPing = _applicationViewModel.MainModel.Sonar.Head.GetPing( start );
            var stopPing = _applicationViewModel.MainModel.Sonar.Head.GetPing( stop );
            // Frame rate is pings per unit of TimeStamp between the two range ends, truncated to
            // int and at least 1. For example, pings 100 to 400 whose timestamps differ by 20 give
            // (400 - 100) / 20 = 15. Equal timestamps would divide by zero, so 100 is used instead.
            var fps = ( stopPing.TimeStamp != startPing.TimeStamp ) 
                ? Math.Max( 1, (int)( (stop - start) / (stopPing.TimeStamp - startPing.TimeStamp)) )
                : 100;

            // The frame-source should match the size of the PingImageControl by default.
            // If the video-overlay option was disabled then use only the WedgeView which
            // provides the grayscale ping image. This will yield a square video with only the
            // ping view (no annotation such as gps position, time stamp, depth, temperature)
            Action setupAndBegin = () =>
            {
                // The logo is shown for the whole export so it appears in every frame; the range
                // check hides it again.
                PingImageControl.ImageView.ShowLogo = true;
                FrameworkElement source = overlay ? (FrameworkElement)PingImageControl : PingImageControl.ImageView;
                _FrameSource = source;
                // The video size is fixed from the source's current layout size, truncated to int.
                // The first frame is written at once, and later frames come from AddVideoFrame as
                // pings arrive.
                _videoCreator = new VideoCreator( path, (int)source.ActualWidth, (int)source.ActualHeight, fps );
                _videoCreator.CurrentFrame = _FrameSource;
                _videoCreator.AddFrame( );
                App.ApplicationViewModel.MainModel.Sonar.ImageDataReceived += AddVideoFrame;
            };
            // Runs on the UI thread because it reads element sizes and renders visuals, and
            // because _videoCreator must be set before AddVideoFrame queues frames.
            setupAndBegin.InvokeOnUiThread( );
        }

        private void OnClick_ConnectToStream( object sender, RoutedEventArgs e )
        {
            var stream = _applicationViewModel.NetworkInterface;
            // Start is tried only when the interface reports it can start. A false result shows
            // the receive address and port it tried to listen on.
            if ( stream.CanStart && !stream.Start( ) )
            {
                App.The.Interlocution.NotifyUserOfError( string.Format( "The stream could not listen on {0}:{1}", stream.ReceiveAddress, stream.ReceivePort ) );
            }
        }

        private void OnClick_DisconnectFromStream( object sender, RoutedEventArgs e )
        {
            _applicationViewModel.NetworkInterface.Stop( );
        }

        /// <summary>
        /// Handles the command-line options. A plain file option opens a sonar file. A script
        /// option reads ROOT/test_scripts/ScriptPath, with ROOT taken from the environment, and
        /// interprets its tokens.
        /// </summary>
        public void RunTestScript()
        {
            CommandLineOptions options = App.The.CommandLineOptions;

            // 1. handle the command-line options that are just 'flags'
            if ( options.IsToLoadSonarFile )
            {
                TryToOpenSonarFile(options.SonarFilePath);
            }

            // 2. the command-line might include a script (external file) to execute once the application 
            // and sonar software is loaded up, etc.
            if ( options.IsScriptRequest )
            {
                int script_line_count = App.TestScript.Count;
                string scriptFileName = options.ScriptPath;
                string ROOT = Environment.GetEnvironmentVariable("ROOT");
                bool is_there = !string.IsNullOrWhiteSpace(ROOT);
                // Each missing prerequisite, such as an unset or blank ROOT, a missing folder or a
                // missing file, tells the user and stops without reading the script.
                if (!is_there)
                {
                    string scream = "I do not see a value for the environment-variable ROOT, thus I do not know where to find test scripts. Skipping the test-script.";
                    App.The.Interlocution.NotifyUserOfError(scream);
                    return;
                }
                string scriptSubFolder = "test_scripts";
                string scriptFolder = Path.Combine(ROOT, scriptSubFolder);
                bool folder_is_there = Directory.Exists(scriptFolder);
                if (!folder_is_there)
                {
                    string scream = "Test script folder " + scriptFolder + " not found -- skipping test-script specified on command-line.";
                    App.The.Interlocution.NotifyUserOfError(scream);
                    return;
                }
                string scriptFilePath = Path.Combine(scriptFolder,scriptFileName);
                bool script_is_there = File.Exists(scriptFilePath);
                if(!script_is_there)
                {
                    string scream = "Skipping test-script " + scriptFileName + " specified on command-line because it is not there.";
                    App.The.Interlocution.NotifyUserOfError(scream);
                    return;
                }
                // Wait, so it is there? Then let us try to open it up.
                string entire = File.ReadAllText(scriptFilePath);
                // Newlines are ignored while splitting, so the script's words may be spread over
                // several lines.
                List<string> parts = Tokenizer.ListFrom(entire,/* doIgnoreNewline. */ true);
                int count = parts.Count;

                const int minimum_number_of_tokens = 4;
                // That 4 is from these:
                // "open", "sonar", "file", "{specific-filename}"
                if (count >= minimum_number_of_tokens )
                {
                    // Consider that maybe, just maybe, we really do have a script file open.
                    string open    = parts[0];
                    string sonar   = parts[1];
                    string file    = parts[2];
                    bool is_script = open == "open" && sonar == "sonar" && file == "file";
                    if (is_script)
                    {
                        // The fourth token has a trailing ',' and then a trailing '.' passed
                        // through StringLib.WithoutAtEnd before it is used as the file name.
                        string text   = StringLib.WithoutAtEnd(parts[3], ',');
                        string filename = StringLib.WithoutAtEnd(text, '.');
                        // TryToOpenSonarFile reports success as soon as the file exists and the
                        // open task is started; a missing file warns the user.
                        bool is_opened = TryToOpenSonarFile(filename);

                        if (is_opened)
                        {
                            int fewest_tokens  = 8;
                            // Reading tokens 5 to 8 needs at least eight tokens; the check keeps
                            // the index reads below in range.
                            bool more_tokens_are_available = count >= fewest_tokens;

                            Func<string, bool> equals_play = x => x == "play";
                            Func<string, bool> equals_for  = x => x == "for";
                            Func<string, bool> equals_pings  = x => StringLib.WithoutAtEnd(x, '.') == "pings";

                            if (more_tokens_are_available)
                            {
                                string play = parts[4];
                                string    @for  = parts[5];
                                string    pings = StringLib.WithoutAtEnd(parts[6], '.');
                                string    num_string = parts[7];

                                // The expected tail is "play for pings N", as in "open sonar file
                                // run1.son play for pings 200". The pings token may end with a
                                // period.
                                bool play_for_pings = equals_play(play) & equals_for(@for) & equals_pings(pings);

                                if (play_for_pings)
                                {
                                    // then try to interpret what comes next as a number.
                                    // also, do not stack our try-parse calls.
                                    int num;
                                    // The count must parse as an int; the result of the parse goes
                                    // only to the trace.
                                    bool parsed = int.TryParse(num_string, out num);
                                    if (parsed)
                                    {
                                        Trace.TraceInformation("Play for {0} pings.", num);
                                    }
                                    else
                                    {
                                        Trace.TraceInformation("Unable to interpret token representing number of pings to run ({0}).", num_string);
                                    }
                                }
                                else
                                {
                                    Trace.TraceInformation("Unable to interpret tokens that come after filename.");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each getter such as SnapshotCommand or RotatePingForward is read once here, so these
        /// bindings keep the command instances created at load time.
        /// </summary>
        private void SetupHotkeys( )
        {
            AddHotkey( _applicationViewModel.OpenFile, new KeyGesture( Key.O, ModifierKeys.Control, "Open File" ) );
            AddHotkey( _applicationViewModel.ToggleRecording, new KeyGesture( Key.R, ModifierKeys.Control, "Toggle Recording" ) );
            AddHotkey( _applicationViewModel.Wedge.ToggleRangeGrid, new KeyGesture( Key.A, ModifierKeys.Control, "Toggle Range Grid" ) );
            AddHotkey( _applicationViewModel.Wedge.ToggleRangeLabels, new KeyGesture( Key.L, ModifierKeys.Control, "Toggle Range Labels" ) );
            AddHotkey( _applicationViewModel.Wedge.AdvanceColorMap, new KeyGesture( Key.PageUp, ModifierKeys.None, "Next Color Map" ) );
            AddHotkey( _applicationViewModel.Wedge.RetreatColorMap, new KeyGesture( Key.PageDown, ModifierKeys.None, "Previous Color Map" ) );
            AddHotkey( SnapshotCommand, new KeyGesture( Key.S, ModifierKeys.Control, "Take a snapshot" ) );
            AddHotkey( _applicationViewModel.UseNextHead, new KeyGesture( Key.Home, ModifierKeys.None, "Switch Heads" ) );
            AddHotkey( RotatePingForward, new KeyGesture( Key.F6, ModifierKeys.None, "Rotate Forward" ) );
            AddHotkey( RotatePingBackward, new KeyGesture( Key.F5, ModifierKeys.None, "Rotate Backward" ) );
            AddHotkey( ResetView, new KeyGesture( Key.Escape, ModifierKeys.None, "Reset View" ) );
            AddHotkey( _applicationViewModel.HelpCommand, new KeyGesture( Key.F1, ModifierKeys.None, "Help" ) );
        }

        /// <summary>
        /// Saves the image view as a JPEG. A cancelled dialog returns before anything is rendered.
        /// </summary>
        private void SavePingWedgeViewToImageOnDisk()
        {
            var sfd = new SaveFileDialog( );
            sfd.FileName = DateStringGenerator.generate( ".jpg" );
            sfd.DefaultExt = ".jpg";
            sfd.Filter = "JPG Files (.jpg)|*.jpg";

            bool? val = sfd.ShowDialog( );
            string filename = "";
            if ( val.HasValue && val.Value )
            {
                filename = sfd.FileName;
            }
            else
            {
                return;
            }

            // The bitmap matches the view's layout size, truncated to whole pixels, and is
            // rendered at 96 DPI.
            int width = (int)PingImageControl.ImageView.ActualWidth;
            int height = (int)PingImageControl.ImageView.ActualHeight;
            var rtb = new RenderTargetBitmap( width, height, 96, 96, PixelFormats.Pbgra32 );
            // The logo is shown only around Render, so the snapshot contains it while the view on
            // screen goes back without it.
            PingImageControl.ImageView.ShowLogo = true;
            rtb.Render( PingImageControl.ImageView );
            PingImageControl.ImageView.ShowLogo = false;

            // FileMode.Create overwrites an existing file of the same name.
            using ( var stm = new FileStream( filename, FileMode.Create ) )
            {
                var jpg = new JpegBitmapEncoder( );
                jpg.Frames.Add( BitmapFrame.Create( rtb ) );
                jpg.Save( stm );
            }
        }

        /// <summary>
        /// A relative name is resolved against the process's current directory by File.Exists. True
        /// means only that the file exists and that the open task has started.
        /// </summary>
        private bool TryToOpenSonarFile(string sonarFilename)
        {
            if ( File.Exists(sonarFilename) )
            {
                Action open_it = (() => _applicationViewModel.OpenSonarFile(sonarFilename));
                var task = new Task(open_it);
                task.Start();
                return true;
            }
            else
            {
                App.The.Interlocution.WarnUser(
                    "Unable to find this file to open. Aborting running the command-line script.",
                    "The sonar file specified is " + sonarFilename,
                    "script issue"
                    );

                return false;
            }
        }


        /// <summary>
        /// Ratio of the viewbox's width to its child's layout width: a 400-wide viewbox around a
        /// 200-wide child gives 2. The result is NaN when there is no FrameworkElement child, and
        /// infinity when the child has zero width.
        /// </summary>
        static double GetScaleFactor( Viewbox viewbox )
        {
            if ( viewbox.Child == null || !(viewbox.Child is FrameworkElement) )
            {
                return double.NaN;
            }
            var child = viewbox.Child as FrameworkElement;
            return viewbox.ActualWidth / child.ActualWidth;
        }

		private void OnMirrorRequested(object sender, RoutedEventArgs e)
		{
			
		}
	}

}

namespace ProViewer4
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    using GalveTia.Unit;
    using GalveTia.Unit.Config;
    using GalveTia.Unit.Formatters;
    using GalveTia.Wpf.Helpers;

    using DomainModels;
    using Models;
    using MessageBox;
    using Properties;
    using ViewModels;
    using Interfaces;
    using Views;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public sealed partial class App : Application, IApp, IAppVersion, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Name of the program defaults to ProViewer4
        /// </summary>
        private static string _productName = "ProViewer4";

        /// <summary>
        /// A shared anonymous object that is a lock to prevent multiple threads from executing the same code at the same time
        /// </summary>
        private static readonly object _syncRoot = new object();

        /// <summary>
        /// The running process started automatically at app launch (side app that runs in parallel)
        /// </summary>
        private Process _runningProcess;

        /// <summary>
        /// The script for testing the app
        /// </summary>
        private static ConcurrentQueue<string> _testScript;

        /// <summary>
        /// A copy of the IApplicationViewModel for interface purposes
        /// </summary>
        private IApplicationViewModel _applicationViewModel;

        /// <summary>
        /// A copy of the view model for internal use only
        /// </summary>
        private ProViewerViewModel _ProViewerViewModel;

        /// <summary>
        /// A copy of the App for internal use only
        /// </summary>
        private static App _Me;

        /// <summary>
        /// A copy of the executable path
        /// </summary>
        private string _sExecutablePath;

        /// <summary>
        /// The interlocution for message box communication between modules
        /// </summary>
        private IInterlocution _interlocution;

        /// <summary>
        /// The folder where preferences are saved
        /// </summary>
        private string _sThisApplicationDataFolder;

        /// <summary>
        /// The visible program version for the about window
        /// </summary>
        private string _programVersion;

        #endregion Private Fields

        #region Public Methods and Operators

        /// <summary>
        /// Saves the application settings
        /// </summary>
        public void SaveSettings()
        {
        }

        /// <summary>
        /// Loads the application settings
        /// </summary>
        public void LoadSettings()
        {
            StartupProgram = Settings.Default.StartupProgram;
            StartupProgramArgs = Settings.Default.StartupProgramArgs;
            StopProgramOnExit = Settings.Default.StopProgramOnExit;
            AppExLaunchOnStartup = Settings.Default.AppExLaunchOnStartup;
        }

        #endregion Public Methods and Operators

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="App"/> class.
        /// We are the application, so set the current directory to the installation folder, so that we can work with customer
        /// supplied datafile names.
        /// </summary>
        public App()
        {
            // Set before the view models are built, so the static ApplicationViewModel and
            // GlobalApplicationViewModel getters read this instance; before the assignments below
            // they return null.
            _Me = this;
            // Relative data file names resolve against the installation folder from here on,
            // whatever folder the program was launched from.
            Directory.SetCurrentDirectory(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            // Both view models wrap the same MainModel instance.
            var model = new MainModel();
            _applicationViewModel = new ApplicationViewModel(model);
            _ProViewerViewModel = new ProViewerViewModel(model);
        }

        #endregion Constructors and Destructors

        #region Public Properties

        public IProViewerTrace ProViewerTrace { get; set; }
        public bool ShowingExceptionDialog { get; set; }

        public bool DomainExceptionCaught { get; set; }

        public bool DispatcherExceptionCaught { get; set; }

        public bool DispatcherUnhandledExceptionCaught { get; set; }

        #endregion Public Properties

        #region Methods

        /// <summary>
        /// Starting commands for the program before main window is loaded
        /// </summary>
        /// <param name="sender">The system so called this method</param>
        /// <param name="e">The arguments passed on startup</param>
        private void OnStartup(object sender, StartupEventArgs e)
        {
            // The splash is shown with auto-close off, so it stays up until Close runs at the end
            // of startup.
            var splashScreen = new SplashScreen("Images/ZenritroGalveTiaSplashScreen.png");
            splashScreen.Show(false);

            CommandLineOptions = new CommandLineOptions(e.Args);
            // Must run before the network and helper-program steps below, because those read the
            // values it loads.
            LoadSettings();
            ApplicationViewModel.InitInstance();
            ShowingExceptionDialog = false;
            DomainExceptionCaught = false;
            DispatcherUnhandledExceptionCaught = false;
            var currentProcess = Process.GetCurrentProcess();
            ProViewerTrace = new ProViewerTrace(currentProcess.Id, "ProViewerTrace");
            ProViewerTrace.TraceInfo(string.Format("ProViewer Started at {0}", DateTime.Now));
            ProViewerTrace.TraceInfo(string.Format(".NET Runtime {0}", Environment.Version));

            if (AppExLaunchOnStartup)
            {

                // When CanStart is false, Start is never called. A failed start is only traced,
                // and startup carries on.
                if (ApplicationViewModel.NetworkInterface.CanStart)
                {
                    if (!ApplicationViewModel.NetworkInterface.Start())
                    {
                        Trace.TraceError("Start of network interface failed");
                    }
                }
                else
                {
                    Trace.TraceError("Did not attempt to start network interface because it was already running");
                }
            }

            if (!string.IsNullOrWhiteSpace(StartupProgram))
            {

                // Built from the executable's folder rather than the current directory, so
                // StartupProgram is a path relative to the installation folder.
                string programpath =
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
                        + Path.DirectorySeparatorChar
                        + StartupProgram;

                if (programpath.Contains(" "))
                {
                    // Wraps the whole path in quotes when any folder or file name contains a
                    // space.
                    programpath = '"' + programpath + '"';
                }

                Process proc = new Process();
                proc.StartInfo.UseShellExecute = true;
                proc.StartInfo.FileName = programpath;
                proc.StartInfo.Arguments = StartupProgramArgs;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                
                // Start throws if the file cannot be found rather than returning false. A false
                // result leaves _runningProcess null, so App_Exit will not close that program.
                if (proc.Start())
                {
                    _runningProcess = proc;
                }
                else
                {
                    Trace.TraceError("Program {0} not started", StartupProgram);
                }


            }

            var culture = new CultureInfo("en-US");
            culture.SetAsDefaultCulture();

            // Under a debugger these handlers are not attached, so exceptions break into the
            // debugger instead of being reported.
            if (!Debugger.IsAttached)
            {
                ProViewerTrace.TraceInfo(string.Format("Setting Unhandled Exception EventHandlers at {0}", DateTime.Now));
                Dispatcher.UnhandledException += Dispatcher_UnhandledException;
                DispatcherUnhandledException += App_DispatcherUnhandledException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            }

            #region Testing scripts
            // Subscribed here, so App_Exit runs only if startup reached this point.
            Exit += App_Exit;

            //Check for any optional command line arguments for testing scripts or file openning
            if (e.Args.Length > 0)
            {
                foreach (var s in e.Args)
                {
                    // Every argument is queued in order, including ones that are also read as
                    // command-line options.
                    TestScript.Enqueue(s);
                }
            }

            CommandLineOptions = new CommandLineOptions(e.Args);
            #endregion Testing scripts
            ProViewerTrace.Flush();
            // HeadFrequency starts as a copy of the Frequency configuration and gets its own
            // formatting below. For example, a value of 455,000 base units shows as 455 with the
            // kilo prefix and no decimals.
            ProViewerViewModel.Unit.AddConfiguration("HeadFrequency", ProViewerViewModel.Unit["Frequency"]);
            UnitUniversalFormatter unitFormatter =
                ((UnitFactory)ProViewerViewModel.Unit["HeadFrequency"]).Definition.Current.Formatter as UnitUniversalFormatter;
            unitFormatter.Prefix = "kilo";
            unitFormatter.Precision = 0u;
            // Runs after the HeadFrequency entry and its formatter exist, so both are included.
            // App_Exit saves the units again.
            UnitConfigSection.Update(ProViewerViewModel.Unit);
            // The splash fades out over one second.
            splashScreen.Close(TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Commands to run during exit of the app before resources are disposed.
        /// </summary>
        /// <param name="sender">The system that called the method</param>
        /// <param name="e">The exit event arguments</param>
        private void App_Exit(object sender, ExitEventArgs e)
        {
            // Units are saved before the view model is shut down and disposed.
            UnitConfigSection.Save(ProViewerViewModel.Unit);
            ApplicationViewModel.ExitInstance();
            ApplicationViewModel.Dispose();
            SaveSettings();
            ProViewerTrace.TraceInfo(string.Format("ProViewer Exited at {0}", DateTime.Now));
            ProViewerTrace.Flush();
            // The trace is closed here, so nothing after this point is traced.
            ProViewerTrace.Close();
            // Close the program started at launch
            if (_runningProcess != null && StopProgramOnExit)
            {
                try
                {
                    // This only asks the helper to close its main window. It does not wait, and it
                    // does not kill a program that ignores the request. It also throws
                    // InvalidOperationException if the helper has already exited.
                    _runningProcess.CloseMainWindow();
                    
                }
                catch (InvalidOperationException)
                {
                    //System can't find window, oh well, carry on
                }
                // Releases only this process handle. The helper program itself may keep running.
                _runningProcess.Dispose();
            }
        }
        /// <summary>
        /// Handler for unhandled exceptions from the dispatcher handlers
        /// </summary>
        /// <param name="sender">The system that called the method</param>
        /// <param name="e">The event args containing the exception</param>
        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // The handler removes itself first, so only the first dispatcher exception is reported
            // here.
            e.Dispatcher.UnhandledException -= Dispatcher_UnhandledException;
            var exceptionViewModel = new ProViewerExceptionViewModel
                            {
                                CurrentException = e.Exception,
                                Description = e.Exception.Message,
                                UnhandledExceptionContext = "Dispatcher.UnhandledException",
                                CustomerEmail = string.Empty,
                                Version = Version,
                            };
            ProViewerTrace.TraceError("Dispatcher_UnhandledException Caught");
            ProViewerTrace.TraceException(exceptionViewModel.CurrentException);
            ProViewerTrace.Flush();
            // The trace is flushed both before and after the report, so the exception is on disk
            // even if submitting fails.
            exceptionViewModel.SubmitBug(false);
            ProViewerTrace.Flush();
            DispatcherUnhandledExceptionCaught = true;
            // Handled stays false, so the exception still reaches the remaining handlers and can
            // end the program.
            e.Handled = false;
        }

        /// <summary>
        /// Event handler for unhandled exceptions in the current app domain
        /// </summary>
        /// <param name="sender">The system that called the method</param>
        /// <param name="e">The event arguments containing the exception</param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // This event only reports. It cannot stop the runtime from terminating the process.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            var exceptionViewModel = new ProViewerExceptionViewModel
                            {
                                CurrentException = (Exception)e.ExceptionObject,
                                Description = ((Exception)e.ExceptionObject).Message,
                                UnhandledExceptionContext = "CurrentDomain.UnhandledException",
                                CustomerEmail = string.Empty,
                                Version = Version
                            };
            ProViewerTrace.TraceError("CurrentDomain_UnhandledException Exception Caught");
            ProViewerTrace.TraceException(exceptionViewModel.CurrentException);
            ProViewerTrace.Flush();
            exceptionViewModel.SubmitBug(false);
            ProViewerTrace.Flush();
            DomainExceptionCaught = true;
        }

        /// <summary>
        /// Event handler for unhandled exceptions in the dispatcher
        /// </summary>
        /// <param name="sender">The system calling the method</param>
        /// <param name="e">The event arguments containing the exception</param>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // The handler removes itself first, so it reacts to at most one UI-thread exception.
            DispatcherUnhandledException -= App_DispatcherUnhandledException;
            if (DispatcherExceptionCaught)
            {
                // FailFast ends the process at once, without running finally blocks or other
                // handlers, so a failure inside the error path cannot loop back into it.
                Environment.FailFast("App_DispatcherUnhandledException caught another unhandled exception handler's exception", e.Exception);
            }

            var exceptionViewModel = new ProViewerExceptionViewModel
            {
                CurrentException = e.Exception,
                Description = e.Exception.Message, 
                UnhandledExceptionContext = "App.DispatcherUnhandledException (UI thread)",
                CustomerEmail = string.Empty,
                Version = Version,
            };
            ProViewerTrace.TraceError("App_DispatcherUnhandledException Unhandled Exception Caught");
            ProViewerTrace.TraceException(exceptionViewModel.CurrentException);
            ProViewerTrace.Flush();
            // Called before DispatcherExceptionCaught is set, because ShowErrorDialog shows
            // nothing once that flag is true.
            ShowErrorDialog(exceptionViewModel);
            DispatcherExceptionCaught = true;
            // Leaving Handled false lets the exception keep propagating after the dialog closes.
            e.Handled = false;
        }

        delegate void DisplayExceptionView(ProViewerExceptionViewModel ex);

        public void ShowErrorDialog(ProViewerExceptionViewModel vm)
        {
            if (!ShowingExceptionDialog)
            {
                // Once any unhandled-exception handler has set its flag, no further dialog is
                // shown. If Dispatcher_UnhandledException has already run, this dialog is
                // suppressed as well.
                if (!DomainExceptionCaught
                    && !DispatcherExceptionCaught
                    && !DispatcherUnhandledExceptionCaught)
                {
                    if (ProViewerTrace.Switch.ShouldTrace(TraceEventType.Error))
                    {
                        ProViewerTrace.TraceException(vm.CurrentException);
                    }

                    var errorWindow = new ProViewerExceptionWindow() { ProViewerExceptionViewModel = vm };
                    ShowingExceptionDialog = true;
                    // ShowDialog blocks until the user closes the window, and the flag stays set
                    // for that whole time.
                    errorWindow.ShowDialog();
                    ProViewerTrace.Flush();
                }
            }
            // Cleared on every path, including the paths where no dialog was shown.
            ShowingExceptionDialog = false;
        }

        #endregion Methods

        /// <summary>
        /// Gets the command line options.
        /// </summary>
        public CommandLineOptions CommandLineOptions { get; private set; }

        /// <summary>
        /// Gets the test script.
        /// </summary>
        public static ConcurrentQueue<string> TestScript
        {
            get
            {
                if (_testScript == null)
                {
                    // Created lazily on first access. OnStartup fills it from the command-line
                    // arguments.
                    _testScript = new ConcurrentQueue<string>();
                }

                return _testScript;
            }
        }

        /// <summary>
        /// Gets the current application instance.
        /// </summary>
        public static App The
        {
            [DebuggerStepThrough]
            get
            {
                // Null when the running Application is not an App.
                return Current as App;
            }
        }

        /// <summary>
        /// Gets the global application view model.
        /// </summary>
        public static IApplicationViewModel GlobalApplicationViewModel
        {
            get
            {
                return _Me._applicationViewModel;
            }
        }

        /// <summary>
        /// Gets the application view model.
        /// </summary>
        public static ProViewerViewModel ApplicationViewModel
        {
            get
            {
                return _Me._ProViewerViewModel;
            }
        }

        /// <summary>
        /// Implement ProductName
        /// </summary>
        public string ProductName
        {
            get
            {
                return _productName;
            }
        }

        /// <summary>
        /// Implement ProductNameShort
        /// </summary>
        public string ProductNameShort
        {
            get
            {
                return _productName;
            }
        }

        /// <summary>
        /// The name of the Vendor (GalveTia)
        /// Required by the IApp interface.
        /// </summary>
        public string VendorName { get { return "GalveTia"; } }
        /// <summary>
        /// Required by the IApp interface
        /// </summary>
        public string ExecutablePath
        {
            get
            {
                if (string.IsNullOrEmpty(_sExecutablePath))
                {
                    var assy = this.GetType().Assembly;
                    // Location of the assembly that defines App, cached after the first read.
                    _sExecutablePath = assy.Location;
                }

                return _sExecutablePath;
            }
        }

        /// <summary>
        /// Gets the name of the program
        /// </summary>
        /// <returns>The program name</returns>
        public static string GetProgramName()
        {
            return _productName;
        }

        /// <summary>
        /// Gets the interlocution.
        /// </summary>
        public IInterlocution Interlocution
        {
            get
            {
                bool lockTaken = false;
                IInterlocution rtn;
                try
                {
                    // The ref overload records whether the lock was really taken, so Exit runs
                    // only when it was.
                    Monitor.Enter(_syncRoot, ref lockTaken);

                    // synchronized
                    if (_interlocution == null)
                    {
                        // Created lazily, once per App, under the lock, so concurrent first
                        // callers share one instance.
                        _interlocution = MessageBox.MessageBox.GetNewInstance(this);
                    }

                    rtn = _interlocution;
                }
                finally
                {
                    if (lockTaken)
                    {
                        // Ensure that the lock is released.
                        Monitor.Exit(_syncRoot);
                    }
                }

                return rtn;
            }
        }

        /// <summary>
        /// Required by the IApp interface
        /// </summary>
        public string ProductIdentificationPrefix { get { return VendorName + " " + ProductNameShort; } }

        /// <summary>
        /// Required by the IApp interface
        /// </summary>
        public string ThisApplicationDataFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_sThisApplicationDataFolder))
                {
                    string path = Path.Combine(VendorName, ProductName);
                    // All users share this folder, for example
                    // {CommonApplicationData}\GalveTia\ProViewer4.
                    _sThisApplicationDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), path);
                }

                return _sThisApplicationDataFolder;
            }
        }

        /// <summary>
        /// Gets the username
        /// </summary>
        public string Username
        {
            get { return Environment.UserName; }
        }

        /// <summary>
        /// Implement Version; used for error logging and reporting
        /// </summary>
        public string Version
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_programVersion))
                {
                    Assembly asDev = Assembly.GetExecutingAssembly();
                    // The four-part assembly version, cached after the first read.
                    _programVersion = asDev.GetName().Version.ToString();
                }

                return _programVersion;
            }
        }

        /// <summary>
        /// Gets the startup program.
        /// </summary>
        public string StartupProgram { get; private set; }
        /// <summary>
        /// Gets the startup program args.
        /// </summary>
        public string StartupProgramArgs { get; private set; }

        /// <summary>
        /// Gets a value indicating whether to stop program on exit.
        /// </summary>
        public bool StopProgramOnExit { get; private set; }
        /// <summary>
        /// Gets a value indicating whether the network interface is started on startup.
        /// </summary>
        public bool AppExLaunchOnStartup { get; private set; }

        /// <summary>
        /// Dispose the app and its resources
        /// </summary>
        public void Dispose()
        {
            // Nulling the field makes a second Dispose call do nothing.
            if (_ProViewerViewModel != null)
            {
                _ProViewerViewModel.Dispose();
                _ProViewerViewModel = null;
            }
        }
    }
}

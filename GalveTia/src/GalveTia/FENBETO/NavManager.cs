/*
 * Each named nav controller gets its own NavMonitor and LockableNavData. A monitor runs a
 * background thread that reads messages from a factory-made controller, stamps them with its ID
 * and stores a clone in its LockableNavData. That object raises NewData on the thread pool, and
 * the manager passes the event on as its own NewData. Monitors report through WorkerStopped; the
 * manager counts these down in numRunning, and when the count reaches zero Running becomes false
 * and StatusChanged fires. NavControllerState is a fixed set of instances compared by reference.
 */
using System;
using System.ComponentModel;
using GalveTia.Sonar.Interfaces;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace GalveTia.FENBETO
{
    [DesignerCategory("Code")]
    public class NavigationManager : IDisposable
    {
        /// <summary>
        /// Number of started workers that have not yet reported WorkerStopped; Start raises it by
        /// the worker count and OnWorkerCompleted lowers it by one per report.
        /// </summary>
        int numRunning = 0;
        bool disposed = false;

        public int WorkerCount { get { return Workers.Count; } }



        /// <summary>
        /// Workers and Data share their keys: addController adds a name to both, and
        /// removeController removes it from both.
        /// </summary>
        private Dictionary<string, NavMonitor> Workers { get; set; }
        private Dictionary<string, LockableNavData> Data { get; set; }

        readonly IModelFactory _factory;

        public NavigationManager( IModelFactory factory )
        {
            _factory = factory;
            Data = new Dictionary<string, LockableNavData>();
            Workers = new Dictionary<string, NavMonitor>();
            numRunning = 0;
        }

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Every monitor is first asked to stop without waiting, so all of them wind down in
        /// parallel, and only then is each waited for and disposed. A monitor that was never
        /// started has m_stopped already set, so its wait returns at once.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            if( disposed )
            {
                return; 
            }
            if( disposing )
            {
                foreach(NavMonitor m in Workers.Values)
                {
                    m.Stop(false);
                }
                foreach(NavMonitor m in Workers.Values)
                {
                    m.Stop(true);
                    m.Dispose();
                }
            }
            disposed = true;
        }

        /// <summary>
        /// While this is true, Stop returns at once; the stop task clears it on the WPF dispatcher.
        /// </summary>
        bool _StopNavPending = false;
        public bool StopNavPending { get { return _StopNavPending; } }

        public event EventHandler<NavDataEventArgs> NewData = (s, e) => { };
        public event EventHandler<EventArgs> StatusChanged = (s, e) => { };

        void OnNewData( object sender, NavDataEventArgs e )
        {
            NewData( sender, e );
        }

        void OnWorkerCompleted( object sender, EventArgs e )
        {
            NavMonitor sndr = sender as NavMonitor;
            // An errored monitor is reported, and counts as stopped, since this handler runs on a
            // thread-pool callback.
            if( sndr.State == NavControllerState.ErrorState )
            {
                Trace.TraceError( "NavMonitor {0} threw an exception", sndr.ID );
            }
            // Interlocked, as stop notifications from several workers may arrive at once.
            int running = Interlocked.Decrement( ref numRunning );
            // More stop reports than workers counted in Start throws here, on the thread-pool
            // thread that raised WorkerStopped.
            if(running < 0)
            {
                throw new Exception( "Negative workers running" );
            }
            // Only the last report flips Running; with three workers the count goes 3, 2, 1, 0,
            // and only the third report raises StatusChanged.
            if(running == 0)
            {
                Running = false;
                StatusChanged( this, new EventArgs() );
            }
        }

        /// <summary>
        /// The name is the given identifier, else the port, else a generated number.
        /// </summary>
        public void addController( NavControllerParams p, string identifier = "" )
        {
            string name = identifier;
            if( name == "" )
            {
                if( p.Port != "" && p.Port != null )
                {
                    name = p.Port;
                }
                else
                {
                    // The first free number from the count plus one, as a removed controller may
                    // leave a higher number in use.
                    int number = Workers.Count;
                    // With workers named "1" and "3", the count is 2, so "3" is tried first, is
                    // found taken, and "4" is chosen.
                    do
                    {
                        name = (++number).ToString();
                    } while( Workers.ContainsKey( name ) );
                }
            }

            // Dictionary.Add throws on a duplicate name, and Data is added first, so a repeated
            // identifier fails before any monitor is created or subscribed.
            Data.Add( name, new LockableNavData( _factory ) );
            Workers.Add( name, new NavMonitor( Data[name], _factory, p, name ) );

            Data[name].NewData += new EventHandler<NavDataEventArgs>( OnNewData );
            Workers[name].WorkerStopped += new EventHandler( OnWorkerCompleted );
        }

        /// <summary>
        /// Returns false for a null or unknown name. A running monitor is stopped before it is
        /// removed and disposed, and Stop's default waits for its thread to finish.
        /// </summary>
        public bool removeController( string identifier )
        {
            if( identifier == null ) return false;
            NavMonitor value;
            if( !Workers.TryGetValue( identifier, out value ) ) return false;
            if( value.State == NavControllerState.Running )
            {
                value.Stop();
            }
            Workers.Remove( value.ID );
            Data.Remove( value.ID );
            value.Dispose();
            return true;

        }

        public void Start()
        {
            if( Workers.Count == 0 )
            {
                throw new InvalidOperationException( "Can't Start without any workers" );
            }
            // numRunning goes up for every worker before it starts, including ones whose Run
            // returns at once because their params are not initialized or their port fails;
            // those raise WorkerStopped at once, so Running is set first.
            Running = true;
            Interlocked.Add( ref numRunning, Workers.Count );
            foreach(KeyValuePair<string,NavMonitor> routine in Workers)
            {
                // Each Start spawns a new thread, and Running is already true here, so early
                // failures that report at once are counted against numRunning.
                routine.Value.Start();
                
            }
            StatusChanged(this, new EventArgs());

        }

        public bool Running { get; private set; }

        /// <summary>
        /// Returns at once when nothing is running or a stop is pending. A task asks every monitor
        /// to stop without waiting for it. With waitForStop, the task blocks until the last
        /// worker's report makes Running false, and the caller blocks on the task.
        /// </summary>
        public void Stop( bool waitForStop = false )
        {
            if( _StopNavPending )
            {
                return;
            }
            if( !Running )
            {
                return;
            }
            ManualResetEvent wait = new ManualResetEvent( false );
            // Runs on whatever thread raises StatusChanged and signals only once Running is false,
            // so the event that Start raises does not release it.
            EventHandler<EventArgs> changed = ((s, e) =>
            {
                if(!Running)
                {
                    wait.Set();
                }
            });
            StatusChanged += changed;
            Task task = new Task(() =>
            {
                foreach(NavMonitor monitor in Workers.Values)
                {
                    monitor.Stop(false);
                }
                if( waitForStop )
                {
                    wait.WaitOne();
                }
                StatusChanged -= changed;
                // The pending flag is cleared through Application.Current's dispatcher, so this
                // needs a running WPF application.
                Application.Current.Dispatcher.BeginInvoke( new Action( () => { _StopNavPending = false; } ), null );
            }   );
            task.Start();
            if( waitForStop )
            {
                task.Wait();
            }
        }
    }

    /// <summary>
    /// Holds the latest nav message under m_mutex. Readers get clones, so a reader's copy is not
    /// changed by later messages.
    /// </summary>
    public class LockableNavData
    {
        readonly object m_mutex = new object();

        INavData m_nav;
        IModelFactory m_factory;

        public event EventHandler<NavDataEventArgs> NewData = (s, e) => { };

        public INavData Data
        {
            get
            {
                if(m_nav == null)
                {
                    return m_factory.CreateNavData();
                }
                lock(m_mutex)
                {
                    return m_nav.Clone();
                }
            }
        }

        public LockableNavData( IModelFactory factory )
        {
            m_factory = factory;
            m_nav = factory.CreateNavData();
        }

        /// <summary>
        /// The stored value is replaced with a copy. The queued event reads Data when it runs, so
        /// it carries a clone of whatever is stored at that moment, which may already be a later
        /// message.
        /// </summary>
        public void Clone( INavData data_to_clone, string ID )
        {
            lock(m_mutex)
            {
                m_nav = data_to_clone.Clone();
            }
            //Then queue work on the thread pool that will emit the NewData event with the eventargs Data object
            //containing the ID and Data (which will be the cloned object)
            ThreadPool.QueueUserWorkItem( unused_state =>
            {
                NewData( this, new NavDataEventArgs( ID, Data ) );

            } );
        }
    }

    /// <summary>
    /// Runs one nav controller on its own background thread. m_stopped starts set, is reset in
    /// Start and is set again when Run ends, so Stop(true) on a monitor that was never started does
    /// not block.
    /// </summary>
    public class NavMonitor : IDisposable
    {
        INavController m_controller;
        LockableNavData Data;
        NavControllerParams m_params;
        readonly IModelFactory _factory;
        Thread worker;
        string id;

        bool m_disposed;

        /// <summary>
        /// Volatile, so the worker loop sees a stop request written from another thread.
        /// </summary>
        volatile bool m_stopRequested = false;
        readonly ManualResetEvent m_stopped;

        public event EventHandler WorkerStopped = ( s, e ) => { };
        /// <summary>
        /// Serializes every call into m_controller between the worker thread and itself.
        /// </summary>
        readonly object _ControllerLock = new object();

        public NavMonitor( LockableNavData data, IModelFactory factory, NavControllerParams p, string identifier = "" )
        {
            Data = data;
            m_params = p;
            _factory = factory;
            m_stopped = new ManualResetEvent( true );
            m_stopRequested = false;

            State = NavControllerState.Null;
            id = identifier;
        }

        /*
         * Deterministic Dispose function
         * */
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }


        protected virtual void Dispose( bool disposing )
        {
            if( m_disposed )
            {
                return;
            }
            if( disposing )
            {
                if( m_stopped != null )
                {
                    m_stopped.Dispose();
                }
            }
            m_disposed = true;
        }

        /// <summary>
        /// Falls back to the port when no identifier was given.
        /// </summary>
        public string ID
        {
            set
            {
                id = value;
            }
            get
            {
                if( id == null || id == "" )
                {
                    return m_params.Port;
                }
                else
                {
                    return id;
                }
            }
        }
        public NavControllerState State { get; private set; }

        /// <summary>
        /// The flag and the event are reset before the thread exists, so a Stop issued right after
        /// Start is not lost.
        /// </summary>
        public void Start()
        {
            m_stopRequested = false;
            m_stopped.Reset();
            worker = new Thread( Run );
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// The loop checks the flag only between getNewMessage calls, so it sees a stop once the
        /// current call returns.
        /// </summary>
        public void Stop( bool wait = true )
        {
            m_stopRequested = true;
            if( wait )
            {
                m_stopped.WaitOne();
            }
        }

        private void Run()
        {
            // Uninitialized params return without touching State, and raise WorkerStopped.
            if(!m_params.Initialized)
            {
                m_stopped.Set();
                ThreadPool.QueueUserWorkItem( unused_state => WorkerStopped( this, new EventArgs() ) );
                return;
            }
            m_controller = _factory.CreateNavigationController();

            State = NavControllerState.NotStarted;
            try
            {
                lock(_ControllerLock)
                {
                    m_controller.Initialize( m_params.Port,
                                         m_params.Baud,
                                         (int)m_params.DataBits,
                                         (int)m_params.Parity,
                                         (int)m_params.StopBits,
                                         (int)m_params.FlowControl );
                }
            }
            catch
            {
                State = NavControllerState.ErrorState;
                m_stopped.Set();
                ThreadPool.QueueUserWorkItem( unused_state => WorkerStopped( this, new EventArgs() ) );
                return;
            }

            // For each NMEA string enabled in the params, its mapped number is passed to
            // enableMessage before the controller starts.
            foreach(KeyValuePair<NMEAString, int> pair in m_params.Dictionary)
            {
                if( m_params.stringEnabled( pair.Key ) )
                {
                    lock( _ControllerLock )
                    {
                        m_controller.enableMessage( pair.Value );
                    }
                }
            }
            lock( _ControllerLock )
            {
                m_controller.Start();
            }
            State = NavControllerState.Running;

            while( true )
            {
                if( m_stopRequested )
                {
                    lock( _ControllerLock )
                    {
                        m_controller.Stop();
                    }
                    State = NavControllerState.Stopped;
                    break;
                }

                INavData data;
                lock( _ControllerLock )
                {
                    data = m_controller.getNewMessage();
                }
                
                // Source is set before storing, so subscribers to NewData can tell which
                // controller sent the data.
                data.Source = ID;
                Data.Clone( data, ID );
            }
            // m_stopped is set before WorkerStopped is queued, so a caller waiting in Stop(true)
            // may return before the manager's count has dropped.
            m_stopped.Set();
            ThreadPool.QueueUserWorkItem( unused_state =>
            {
                WorkerStopped( this, new EventArgs() );
            } );
        }
    }

    /// <summary>
    /// A closed set of named states; the protected constructor limits new values to subclasses, and
    /// ToString gives the upper-case name.
    /// </summary>
    public class NavControllerState
    {
        string m_state;
        protected NavControllerState( string state )
        {
            m_state = state;
        }
        public override string ToString()
        {
            return m_state;
        }

        public static NavControllerState Running = new NavControllerState( "RUNNING" );
        public static NavControllerState Stopped = new NavControllerState( "STOPPED" );
        public static NavControllerState NotStarted = new NavControllerState( "NOTSTARTED" );
        public static NavControllerState ErrorState = new NavControllerState( "ERRORSTATE" );
        public static NavControllerState Null = new NavControllerState( "NULL" );
    }

}

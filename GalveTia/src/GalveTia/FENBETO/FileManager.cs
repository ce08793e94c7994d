using System;
using System.Threading;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using GalveTia.Sonar.Interfaces;

namespace GalveTia.FENBETO
{
    /// <summary>
    /// Event arguments for when files are saved.
    /// </summary>
    public class SonSaveEventArgs : EventArgs
    {
        public string[] SavedFiles { get; private set; }
        public SonSaveEventArgs(List<string> files)
        {
            SavedFiles = new string[files.Count];
            files.CopyTo(SavedFiles);
        }
        public SonSaveEventArgs(string file)
        {
            SavedFiles = new string[1];
            SavedFiles[0] = file;
        }
    }

    public sealed class FileManager : IDisposable
    {
        #region SonarWrapperFile Declarations
        private ISonar _fileSonar;
        private readonly IModelFactory _SonarFactory;
        private Dictionary<int, IHead> _fileHeads;
        private readonly INavData _navData;
        private ConcurrentQueue<IPing> _pingsToPut;

        readonly private object _fileSonarLock = new object();
        #endregion

        #region LifeSpan Variables
        /// <summary>
        /// This event triggers new work to be done by the FileManager thread.  It is set whenever a new ping
        /// arrives via "OnNewPing" and when the FileManager is stopped.  It is reset in the FileManager's
        /// thread when the FileManager starts work.
        /// </summary>
        private readonly ManualResetEvent _newDataTriggerEvent;
        /// <summary>
        /// This event lets the FileManager signal that it has completed its work.  The FileManager sets the event
        /// after it has closed its target file.  It is reset when the FileManager thread is started.
        /// </summary>
        private readonly ManualResetEvent _stoppedSignalEvent;
        /// <summary>
        /// The thread that the FileManager does its work on.  It is started when the FileManager is started and stopped
        /// when the FileManager is stopped.
        /// </summary>
        private Thread _workerThread;
        /// <summary>
        /// Controls whether the thread should continue to process new pings or to stop processing
        /// pings.  When "Stop" is called, this flag is set so that the thread will stop at its next opportunity.
        /// </summary>
        private bool _isCancellationRequested;
        #endregion

        #region Misc Declarations
        private readonly List<string> _filenamesSavedTo;

        /// <summary>
        /// Builds a head lookup keyed by index 0..HeadCount-1. Ping writes look up by
        /// p.Head.HeadID, so this assumes head IDs match those indices in the file sonar.
        /// </summary>
        private static Dictionary<int, IHead> CreateHeads(ISonar sonar)
        {
            var headdict = new Dictionary<int, IHead>();
            for( int h = 0; h < sonar.HeadCount; h++ )
            {
                headdict[h] = sonar.GetHead(h);
            }
            return headdict;
        }

        /// <summary>
        /// Closes a finished file: its heads hold it open as well as its sonar.
        /// </summary>
        private static void Close(ISonar sonar, Dictionary<int, IHead> heads)
        {
            foreach( IHead head in heads.Values )
            {
                head.Dispose();
            }
            sonar.Dispose();
        }

        /// <summary>
        /// Closes the current file under the file lock; later writes then find no file.
        /// </summary>
        private void CloseFile()
        {
            lock( _fileSonarLock )
            {
                Close( _fileSonar, _fileHeads );
                _fileSonar = null;
            }
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Size of the file currently being recorded to in MB
        /// </summary>
        public double FileSizeMb
        {
            get
            {
                // Reads the field once into a local so the null check does not race with Run
                // nulling it after stop.
                ISonar sonar = _fileSonar;
                if( sonar != null )
                {
                    try
                    {
                        // FileSize divided by 1000, so the result is in MB only if FileSize is in
                        // kB; MaxFileSizeMb is compared against this value.
                        return sonar.FileSize / 1000.0;
                    }
                    catch( ObjectDisposedException )
                    {
                        // -2 means the file was disposed mid-read and -1 means no file is open.
                        // Both stay below any positive MaxFileSizeMb, so neither can trigger a
                        // split.
                        return -2.0;
                    }
                }
                else
                {
                    return -1;
                }

            }
        }

        /// <summary>
        /// Name of the file being recored to
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Name of the file currently being recorded to
        /// </summary>
        public string CurrentFileName { get { lock (_filenamesSavedTo) { return _filenamesSavedTo[_filenamesSavedTo.Count - 1]; } } }

        /// <summary>
        /// How long to go before considering Nav stale
        /// </summary>
        public double NavStaleTimeout { get; set; }

        /// <summary>
        /// Write nav data straight into the sonar file as it arrives instead of attaching it to the pings
        /// </summary>
        public bool NavIsAsync { get; set; }

        /// <summary>
        /// Maximum size in Megabytes the main sonar file should be before generating a new one and writing to it
        /// </summary>
        public double MaxFileSizeMb { get; set; }

        /// <summary>
        /// Is the FileManager in the recording state
        /// </summary>
        public bool IsRecording { get; private set; }
        #endregion
        /// <summary>
        /// Emitted when all files are saved after recording has stopped
        /// </summary>
        public event EventHandler<SonSaveEventArgs> DoneSaving = (s, e) => { };

        /// <summary>
        /// Emited when the FileManager has split a file and has started a new file to write to
        /// </summary>
        public event EventHandler<SonSaveEventArgs> FileSplit = (s, e) => { };


        /// <summary>
        /// This constructor doesn't start the manager. Property can be set and then the
        /// Start method can be called after that. The filename is required and can not otherwise
        /// be set.
        /// </summary>
        /// <param name="filename">The filename of the file this is going to be saved to.</param>
        public FileManager( string filename, ISonar son, IModelFactory factory )
        {
            _SonarFactory = factory;

            // A file is created straight away, so the target is already open before Start is
            // called.
            if( !string.IsNullOrEmpty( filename ) )
            {
                _fileSonar = factory.CreateSonar();
                _fileSonar.CreateFile( filename, son, "" );
                FileName = filename;
            }
            else
            {
                throw new Exception( "Error: file name cannot be null or empty" );
            }

            if( _fileSonar != null )
            {
                _fileHeads = CreateHeads( _fileSonar );
            }

            //set the defaults 
            NavStaleTimeout = 5.0;
            // The queue hands out pings in arrival order, and the sonar thread may add while the
            // worker takes.
            _pingsToPut = new ConcurrentQueue<IPing>();
            _newDataTriggerEvent = new ManualResetEvent(false);
            _stoppedSignalEvent = new ManualResetEvent(false);
            _isCancellationRequested = false;
            NavIsAsync = false;
            _navData = _SonarFactory.CreateNavData();
            MaxFileSizeMb = 500.0;
            // Run clears this list and puts FileName first, so CurrentFileName is only valid once
            // the worker thread has started.
            _filenamesSavedTo = new List<string>(1);
        }

        /// <summary>
        /// Writes a ping directly to the matching head of the current file.
        /// </summary>
        public void putPing(IPing p)
        {
            // Shares the lock with file splitting, so a ping never lands on heads of a file that
            // is being swapped out.
            lock( _fileSonarLock )
            {
                // Nothing is written once the recording has stopped and its file is closed.
                if( _fileSonar != null )
                {
                    _fileHeads[p.Head.HeadID].PutPing(p);
                }
            }
        }

        /// <summary>
        /// Writes nav data directly to the current file, stamped with the current UTC time.
        /// </summary>
        public void putNavAsync(INavData nav)
        {
            lock( _fileSonarLock )
            {
                // DateTime.Now.ToUniversalTime().ToString() gives a culture-formatted text stamp,
                // not a machine-parsed one.
                nav.UserNavString = DateTime.Now.ToUniversalTime().ToString();
                if( _fileSonar != null )
                {
                    _fileSonar.PutNavData(nav);
                }
            }
        }

        /// <summary>
        /// Allows insertion of eventmarks into the sonar file
        /// </summary>
        public void PutEventMark(string key, string text)
        {
            lock( _fileSonarLock )
            {
                if( _fileSonar != null )
                {
                    _fileSonar.PutEventMark(key, text);
                }
            }
        }

        /// <summary>
        /// This starts the FileManager.  This function will not block.  The thread that runs this instance
        /// of the FileManager is "FileManager Thread".
        /// </summary>
        public void Start()
        {
            // A stopped recording has closed its file, so it cannot record again.
            if( _fileSonar == null )
            {
                throw new InvalidOperationException( "The recording has stopped and its file is closed" );
            }
            _workerThread = new Thread(Run);
            _workerThread.IsBackground = true;
            _workerThread.Name = "FileManager Thread";
            // Reset before the thread starts so that a Set left over from an earlier run cannot be
            // seen as this run's completion.
            _stoppedSignalEvent.Reset();
            _workerThread.Start();
            IsRecording = true;
        }//end Start

        /// <summary>
        /// Stops the FileManager, without waiting for pings to finish being written.
        /// </summary>
        public string[] Stop()
        {
            // The thread only checks this flag between batches, so pings still in the queue are
            // dropped. Set then wakes the wait so the loop can see the flag.
            _isCancellationRequested = true;
            _newDataTriggerEvent.Set();
            // Copied at call time, before the worker may split again or finish, so a later split
            // is missing from this array. DoneSaving carries the final list.
            lock( _filenamesSavedTo )
            {
                string[] ret = new string[_filenamesSavedTo.Count];
                _filenamesSavedTo.CopyTo(ret);
                return ret;
            }
        }
        
        #region Private Functions

        /// <summary>
        /// This is the work that the FileManager thread does.
        /// </summary>
        private void Run()
        {
            lock( _filenamesSavedTo )
            {
                _filenamesSavedTo.Clear();
                _filenamesSavedTo.Add(FileName);
            }
            while( !_isCancellationRequested )
            {
                IPing p;
                _newDataTriggerEvent.WaitOne();

                // Reset comes after waking and before draining, so a ping pushed during the drain
                // sets the event again and is not missed on the next wait.
                _newDataTriggerEvent.Reset();


                while( _pingsToPut.TryDequeue( out p ) )
                {
                    // Cloned so that attaching nav data does not change the ping object held by
                    // the sender.
                    p = p.Clone();

                    if( _navData != null && _navData.DataValid)
                    {
                        if( ! NavIsAsync)
                        {
                            lock( _navData )
                            {
                                // Nav is attached only when fields are still fresh within
                                // NavStaleTimeout. This call also removes the stale fields from
                                // the shared nav data.
                                if( _navData.ClearStaleFields( NavStaleTimeout ) > 0 )
                                {
                                    p.SetNavData( _navData );
                                }
                            }
                        }
                    }

                    lock( _fileSonarLock )
                    {
                        _fileHeads[p.Head.HeadID].PutPing( p );
                    }
                    // Split is skipped once stop is requested so no empty file is created just
                    // before closing.
                    if( FileSizeMb >= MaxFileSizeMb && ! _isCancellationRequested)
                    {
                        string next;
                        // A file "D:\x\run.son" with one name saved gives "D:\x\run_1.son". If
                        // that exists, it tries "run_1_1.son", then "run_1_2.son", and
                        // so on.
                        string pathWithoutExtension = Path.Combine(Path.GetDirectoryName(FileName), Path.GetFileNameWithoutExtension(FileName));
                        string ext = Path.GetExtension(FileName);    
                        lock( _fileSonarLock )
                        {
                            ISonar nextFile = _SonarFactory.CreateSonar();
                            bool complete = false;
                            int num = 0;
                            do
                            {
                                next = pathWithoutExtension + "_" + _filenamesSavedTo.Count;
                                if( num > 0 )
                                {
                                    next += "_" + num;
                                }
                                next += ext;
                                // A file that already exists moves to the next suffix. A failed
                                // create lasts, even where it left the file behind, so recording
                                // goes on in the current file.
                                if( File.Exists( next ) )
                                {
                                    num++;
                                    continue;
                                }
                                try
                                {
                                    nextFile.CreateFile( next, _fileSonar, "" );
                                    complete = true;
                                }
                                catch( Exception e )
                                {
                                    Trace.TraceError( "FileManager: cannot create {0}: {1}", next, e.Message );
                                    break;
                                }
                            } while (!complete);
                            if( complete )
                            {
                                // Heads are built before both fields are replaced, so readers
                                // under the lock never see a new sonar with old heads.
                                Dictionary<int, IHead> nextHeads = CreateHeads(nextFile);
                                Close( _fileSonar, _fileHeads );
                                _fileSonar = nextFile;
                                _fileHeads = nextHeads;
                                lock( _filenamesSavedTo )
                                {
                                    _filenamesSavedTo.Add(next);
                                }
                                // Raised on the thread pool so that listeners cannot stall
                                // recording. next is captured per split.
                                ThreadPool.QueueUserWorkItem( x => { var fs = FileSplit; if(fs != null) { fs( this, new SonSaveEventArgs( next ) ); }});
                            }
                            else
                            {
                                nextFile.Dispose();
                            }
                        }
                    }
                }
            }

            // The earlier parts were closed at their splits; the current one is closed here.
            CloseFile();
            _isCancellationRequested = false;
            // Raised on the worker thread, before the stopped signal is set.
            DoneSaving(this, new SonSaveEventArgs(_filenamesSavedTo));
            IsRecording = false;
            _stoppedSignalEvent.Set();
        }//end run
        #endregion
        #region Useful Event Handlers
        /// <summary>
        /// Enqueues pings into FileManager as it receives them from the sonar
        /// </summary>
        public void OnNewPing( object sender, PingEventArgs e )
        {
            // Called from the sonar thread while the worker takes from the same queue.
            _pingsToPut.Enqueue( e.Ping );
            _newDataTriggerEvent.Set();
        }

        /// <summary>
        /// Write most recent Nav date got from the sonar into the navData
        /// </summary>
        public void OnNewNavDataReceived( object sender, NavDataEventArgs e )
        {
            INavData data = e.Data.Clone(); //Clone it first in case a sync call comes while we are trying to merge

            //If it has no valid data, ignore it entirely
            if( data.ClearStaleFields( NavStaleTimeout ) != 0)
            {
                if( NavIsAsync )
                {
                    putNavAsync( data );
                }
                else
                {
                    // Locked against the worker thread, which reads and clears stale fields from
                    // the same object.
                    lock( _navData )
                    {
                        _navData.Merge( data );
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// Disposed FileManager's heap resources
        /// </summary>
        public void Dispose()
        {
            // A running worker is stopped and waited for; a file never recorded to is closed.
            if( _workerThread != null )
            {
                Stop();
                _workerThread.Join();
            }
            else
            {
                CloseFile();
            }
            _stoppedSignalEvent.Dispose();
            _newDataTriggerEvent.Dispose();
        }
    } //end FileManager   
}//end namespace GalveTia.FENBETO

using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Net.Sockets;
using System.Diagnostics;

using GalveTia.Sonar.Interfaces;

namespace GalveTia.Sonar.FENBETO
{
	public sealed class SonarController : ISonarController, IDisposable
	{
		# region Private key fields

		private bool _IsRealTime = false;

		private bool _IsPlaybackOneTime = false;

		private int _StartPingNr;

		private int _StopPingNr;

		private bool _IsRunning = false;

		private int _NumberOfPingsLimit;

		private int _pingIndex = -1;

		// used to offset a change in refreshRate otherwise after changing RefreshRateMS it can take a long time until change is noticed
		private ManualResetEventSlim _SleepEvent = new ManualResetEventSlim(false);

		private CancellationTokenSource _CancelThreadToken;

		private Thread _MasterCalculationThread;

		private Thread _PingThread;

		private event EventHandler<StopEventArgs> _Disconnected;

		private event EventHandler<EventArgs> _Connected;

		private event EventHandler<PingEventArgs> _PingReceived;

		private event EventHandler<PingSyncEventArgs> _PingSync;

		private event EventHandler<NavDataEventArgs> _NavDataReceived;

		private bool _IsNumberOfPingsLimited;

		private bool _PingStarted;

		private int _PingCount;

		private readonly ISonar _sonar;

		private readonly IHead[] _heads;

		private IHead _Head;

		private int _headIndex;

		private volatile bool _isStopRequested;

		private volatile bool _IsUsingUdpPolling;

		private volatile bool _IsUsingUdpListen;

		private volatile bool _IsUsingTcp;

		private bool _IsPaused;

		private bool _IsWaitingForPing;

		private bool _IsDelayingLivePings;

		// used in call backs to update UI with information of events happening in this control.
		private EventHandler<EventArgs> _OnPingMarkerReached = delegate { };

		private List<ParameterizedThreadStart> _CalculationThreadMethods = new List<ParameterizedThreadStart>();

		private BlockingCollection<PingInfo> _PingCollection = new BlockingCollection<PingInfo>();

		private BlockingCollection<int> _PingRequestCollection = new BlockingCollection<int>();

		private Barrier _CancellationBarrier = new Barrier(0);

		private int _PingSpeed = 1;

		private Stopwatch _RunningTimer = new Stopwatch();

		private readonly DateTime _UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		private object _ExternalPingLockObject = new object();

		# endregion

		# region public members needed in UI

		public SonarController(ISonar s, int requestedHead)
		{
			RefreshRateMS = 0;

			RegisterSonarCalculationThread<PingTimeAndData>("SonarController.SyncCalculation", new PingTimeAndData(null, _RunningTimer.Elapsed), SyncCalculation, SyncExpose);
			RegisterSonarCalculationThread<int>("SonarController.NavDataExpose", null, NavDataExpose);
			RegisterSonarCalculationThread<int>("SonarController.PingExpose", null, PingExpose);

			// set up/init this controller
			_sonar = s;

			// get a list of the different heads available in s
			_heads = new IHead[_sonar.HeadCount];
			for (int i = 0; i < _heads.Length; i++)
			{
				_heads[i] = _sonar.GetHead(i);
			}

			// prefer to use the UI requested head since it is available and has data
			foreach (IHead h in _heads)
			{
				if (h.PingCount == 0)
				{
					continue;
				}

				_headIndex = h.HeadID;
				_Head = h;

				if (_headIndex == requestedHead)
				{
					break;
				}
			}

			// A live link may have no pings on any head yet; the requested head then plays.
			if (_Head == null && !_sonar.IsFile && requestedHead >= 0 && requestedHead < _heads.Length)
			{
				_headIndex = requestedHead;
				_Head = _heads[_headIndex];
			}

			// can be null if no head has data
			if (_Head != null)
			{
				// The stop ping defaults to the last index of the chosen head. With no head that
				// has data, it stays at 0.
				StopPingNr = _Head.PingCount - 1;
			}

			IsUsingTcp = true;

			IsDelayingLivePings = false;

			IsWaitingForPing = false;
		}

		public int HeadIndex
		{
			get
			{
				return _headIndex;
			}

			set
			{
				// Changing the head restarts both worker threads, and StopEventArgs reports that
				// heads are being switched.
				if (value < 0 || value >= _heads.Length)
				{
					throw new ArgumentOutOfRangeException("HeadIndex");
				}

				Stop(true);

				_headIndex = value;

				_Head = _heads[_headIndex];

				// The new head plays its own pings, as the constructor sets them.
				StartPingNr = 0;
				StopPingNr = _Head.PingCount - 1;

				Start(true);
			}
		}

		public bool IsDelayingLivePings
		{
			get
			{
				return _IsDelayingLivePings;
			}

			set
			{
				_IsDelayingLivePings = value;
			}
		}

		public bool IsRealTime
		{
			get { return _IsRealTime; }

			set { _IsRealTime = value; }
		}

		public int PingCount
		{
			get { return _heads[_headIndex].PingCount; }
		}

		public bool IsPlaybackOneTime
		{
			get { return _IsPlaybackOneTime; }
			set { _IsPlaybackOneTime = value; }
		}

		public int StartPingNr
		{
			get { return _StartPingNr; }
			set { _StartPingNr = value; }
		}

		public int StopPingNr
		{
			get { return _StopPingNr; }
			set { _StopPingNr = value; }
		}

		public bool IsRunning
		{ get { return _IsRunning; } }

		public bool IsUsingTcp
		{
			get { return _IsUsingTcp; }
			set
			{
				_IsUsingTcp = value;

				// Setting one transport to true clears the other two, so at most one of them is
				// active. Setting a transport to false leaves the others untouched.
				if (value)
				{
					IsUsingUdpListen = false;
					IsUsingUdpPoll = false;
				}
			}
		}

		public bool IsUsingUdpListen
		{
			get { return _IsUsingUdpListen; }
			set
			{
				_IsUsingUdpListen = value;

				if (value)
				{
					IsUsingUdpPoll = false;
					IsUsingTcp = false;
				}
			}
		}

		public bool IsUsingUdpPoll
		{
			get { return _IsUsingUdpPolling; }
			set
			{
				_IsUsingUdpPolling = value;

				if (value)
				{
					IsUsingUdpListen = false;
					IsUsingTcp = false;
				}
			}
		}

		public int NumberOfPingsLimit
		{
			get { return _NumberOfPingsLimit; }
			set { _NumberOfPingsLimit = value; }
		}

		public int PingIndex
		{
			get
			{
				lock (_ExternalPingLockObject)
				{
					return _pingIndex;
				}
			}

			set
			{
				lock (_ExternalPingLockObject)
				{
					_pingIndex = value;
				}
			}
		}

		public double PingRate { get; private set; }

		public int RefreshRateMS
		{
			get;
			set;
		}

		public ISonar Sonar
		{
			get
			{
				return _sonar;
			}
		}

		public IHead CurrentHead
		{
			get
			{
				return _Head;
			}
		}

		public void Start(bool switchingHeads = false)
		{
			// Stopping first joins any earlier threads, so the barriers and collections never have
			// two sets of threads on them.
			Stop(switchingHeads);

			_RunningTimer.Start();

			_isStopRequested = false;
			_PingCount = 0;
			_PingStarted = false;

			// if NumberOfPingsLimit is 0 it is not limited
			_IsNumberOfPingsLimited = NumberOfPingsLimit != 0;

			// The index starts one before StartPingNr because CalculateNextPing adds PingSpeed
			// before the first fetch. Example: start 10 at speed 1 gives 9 + 1 = 10.
			_pingIndex = StartPingNr - 1;

			if (_CancelThreadToken == null)
			{
				_CancelThreadToken = new CancellationTokenSource();
			}

			_PingThread = new Thread(PingThread);
			_PingThread.IsBackground = true;

			_MasterCalculationThread = new Thread(MasterCalculationThread);
			_MasterCalculationThread.IsBackground = true;

			// The master thread is started before the ping thread so that consumers of
			// _PingCollection exist before pings are produced.
			_MasterCalculationThread.Start();

			_PingThread.Start();

			_IsRunning = true;

			if (_Connected != null)
			{
				_Connected(this, new EventArgs());
			}

			// we need at least 2 since our calculation uses 2 pings, hopefully this does not cause read miss if only one ping ok
			GetNextPing();
			GetNextPing();
		}

		/// <summary>
		/// Cancels the main worker thread, I.E. stops all communication.
		/// </summary>
		private void StopRun(bool switchingHeads)
		{
			_IsRunning = false;

			if (_CancelThreadToken != null)
			{
				_CancelThreadToken.Cancel();
			}

			_CancelThreadToken = null;

			// execute disconnect event
			_Disconnected?.Invoke(this, new StopEventArgs(switchingHeads));
		}

		public void Pause()
		{
			IsPaused = true;

			// Queued requests are discarded so that PingThread fetches nothing more while paused.
			while (_PingRequestCollection.TryTake(out _)) { }
		}

		/// <summary>
		///  sets player speed and starts if it never has run, will only resume from where its left of if already running.
		/// </summary>
		public void PlayAtSpeed(int Speed)
		{
			PingSpeed = Speed;

			if (IsPaused || !IsRunning)
			{
				// In one-time playback that ended at the stop ping, resuming restarts from the
				// start ping; GetNextPing adds the speed before it fetches.
				if (IsPlaybackOneTime && _pingIndex >= StopPingNr)
				{
					_pingIndex = StartPingNr - PingSpeed;
				}

				IsPaused = false;

				if (!IsRunning)
				{
					Start(false);
				}
				else
				{
					GetNextPing();
				}
			}
		}

		/// <summary>
		/// Changes the playback speed, but does not start (or stop) playback.
		/// </summary>
		/// <param name="Speed">playback speed, + = forward, - = reverse</param>
		public void ChangePlaybackSpeed(int Speed)
		{
			PingSpeed = Speed;
		}

		public bool IsPaused
		{
			get
			{
				return _IsPaused;
			}

			private set
			{
				if (value)
				{
					_SleepEvent.Set();
				}
				else
				{
					_SleepEvent.Reset();
				}

				_IsPaused = value;
			}
		}

		public bool IsWaitingForPing
		{
			get
			{
				lock (_ExternalPingLockObject)
				{
					return _IsWaitingForPing;
				}
			}

			private set
			{
				lock (_ExternalPingLockObject)
				{
					_IsWaitingForPing = value;
				}
			}
		}

		public int PingSpeed
		{
			get
			{
				return _PingSpeed;
			}

			private set
			{
				_PingSpeed = value;
			}
		}
		# endregion

		# region private methods

		/// <summary>
		/// Figures out what is the next ping, in regards to speed, start, and stop ping. Limits pingcount etc..
		/// </summary>
		private int CalculateNextPing(int pingNr, out bool stopRun, out bool markerReached)
		{
			stopRun = false;
			markerReached = false;

			if (_isStopRequested)
			{
				stopRun = true;
				return pingNr;
			}

			// With a negative PingSpeed, playback moves backwards. With a speed of 0, the same
			// ping is repeated.
			pingNr += PingSpeed;

			if (_IsNumberOfPingsLimited)
			{
				Trace.TraceInformation("pingCount={0}", _PingCount);

				// Check if the number of pings played
				// has reached the specified number.
				_PingCount++;
				// _PingCount is incremented before the check, so with a limit of N the (N+1)th
				// call stops the run. Example: limit 3 allows three pings and stops on the fourth.
				if (_PingCount > NumberOfPingsLimit)
				{
					markerReached = true;
					stopRun = true;
					return pingNr;
				}
			}

			// this can be either from file, tcp or udp.
			lock (_ExternalPingLockObject)
			{
				if (_sonar.IsFile && _Head.PingCount > 0)
				{
					// Check if the one time only ping stop ping has been met,
					// if so stop playback.
					if (_PingSpeed > 0 && pingNr > _StopPingNr)
					{
						if (_IsPlaybackOneTime)
						{
							pingNr = _StopPingNr;
							_IsPaused = true;
							markerReached = true;
						}
						else
						{
							pingNr = _StartPingNr;
						}
					}

					// Check if the one time only start ping has been met,
					// if so stop playback.
					if (_PingSpeed < 0 && pingNr < _StartPingNr)
					{
						if (_IsPlaybackOneTime)
						{
							pingNr = _StartPingNr;
							_IsPaused = true;
							markerReached = true;
						}
						else
						{
							pingNr = _StopPingNr;
						}
					}
				}
				else
				{
					// Live.
					pingNr = 1;
				}

				if (!_sonar.IsFile)
				{
					// Live allways wants new pings.
					pingNr = -1;
				}
			}

			return pingNr;
		}

		private void GetNextPing()
		{
			bool redo;

			do
			{
				redo = false;

				bool stopRun;
				bool markerReached;

				lock (_ExternalPingLockObject)
				{
					_pingIndex = CalculateNextPing(_pingIndex, out stopRun, out markerReached);

					if (!stopRun)
					{
						InternalGetPing(_pingIndex);
					}
				}

				if (markerReached)
				{
					_OnPingMarkerReached(this, new EventArgs());
				}

				if (stopRun)
				{
					StopRun(false);
				}

			} while (redo);
		}

		private void InternalGetPing(int pingNumber)
		{
			_PingRequestCollection.Add(pingNumber);
		}

		public void GetPing(int ping_nr, Action whenCompleted = null)
		{
			IPing ping = null;

			lock (_ExternalPingLockObject)
			{
				// Only one external ping may be in flight. A second call returns at once until
				// SyncExpose clears the flag, and the flag is also cleared if the fetch throws.
				if (IsWaitingForPing)
				{
					return;
				}

				IsWaitingForPing = true;

				try
				{
					ping = _Head.GetPing(ping_nr);
				}
				catch
				{
					Trace.TraceError("GetPing({0}) exception", ping_nr);
					IsWaitingForPing = false;

					return;
				}
			}

			ProcessPing(ping, true, whenCompleted);
		}

		public void RegisterSonarCalculationThread<T>(string threadName, T properties, SonarThreadDelegate<T> calculationAction, SonarThreadDelegate<T> exposeAction)
		{
			ParameterizedThreadStart entry = obj =>
			{
				GenericPingCalculationThread(obj, threadName, properties, calculationAction, exposeAction);
			};

			_CalculationThreadMethods.Add(entry);
		}

		public void RegisterSonarCalculationThread<T>(string threadName, SonarThreadDelegate<T> calculationAction, SonarThreadDelegate<T> exposeAction) where T : new()
		{
			T properties = new T();

			ParameterizedThreadStart entry = obj =>
			{
				GenericPingCalculationThread(obj, threadName, properties, calculationAction, exposeAction);
			};

			_CalculationThreadMethods.Add(entry);
		}

		// Main ping thread.
		private void PingThread()
		{
			Thread.CurrentThread.Name = "SonarController.PingThread";

			_CancellationBarrier.AddParticipant();

			// The token source is captured locally because StopRun sets the field to null while
			// this thread is still running.
			CancellationTokenSource sc = _CancelThreadToken;

			try
			{
				CancellationToken cancellation = sc.Token;

				int nextPingNr = _PingRequestCollection.Take(cancellation);

				IPing ping = null;

				while (true)
				{
					bool redo = true;

					try
					{
						if (_IsUsingUdpPolling && !_sonar.IsFile && _sonar.SupportsMulticast)
						{
							ping = _Head.GetPingMulticast(nextPingNr);
						}
						else if (_IsUsingUdpListen && !_sonar.IsFile && _sonar.SupportsMulticast)
						{
							ping = _Head.ListenForPingMulticast();
						}
						else
						{
							ping = _Head.GetPing(nextPingNr);
						}

						ProcessPing(ping);

						nextPingNr = _PingRequestCollection.Take(cancellation);

						// The temperature request runs only after the next request has been taken,
						// so it happens between pings and never delays handing the current ping
						// over.
						if (!_sonar.IsFile)
						{
							_sonar.RequestTemperatureBlocking();
						}

						ping = null;
					}
					catch (TimeoutException)
					{
						if (cancellation.IsCancellationRequested)
						{
							throw new OperationCanceledException();
						}

						if (!_sonar.IsFile)
						{
							while (redo)
							{
								if (cancellation.IsCancellationRequested)
								{
									throw new OperationCanceledException();
								}

								// On a live link a timeout triggers repeated reopen attempts until
								// one succeeds or cancellation is requested. Socket errors during
								// a reopen are swallowed so that the loop retries.
								try
								{
									ReopenSonar();
									redo = false;

								}
								catch (SocketException)
								{
								}
							}

							redo = true;
						}
					}
					catch (SocketException)
					{
						if (cancellation.IsCancellationRequested)
						{
							throw new OperationCanceledException();
						}

						ReopenSonar();
					}
				}
			}
			catch (Exception e)
			{
				// This catch handles cancellation and any other exception, and it disposes the
				// captured token source, not the field. StopRun has already set that field to
				// null; after any other exception it stops the run here, so the master thread
				// meets this one at the barrier and the controller no longer reports running.
				if (!(e is OperationCanceledException))
				{
					Trace.TraceError("PingThread exception {0}", e);
					StopRun(false);
				}

				_CancellationBarrier.SignalAndWait();
				_CancellationBarrier.RemoveParticipant();

				sc.Dispose();
			}

			// drain
			while (_PingRequestCollection.TryTake(out _)) { }
		}

		private void ReopenSonar()
		{
			_sonar.Reopen();

			for (int z = 0; z < _heads.Length; z++)
			{
				_heads[z].Reconnect(_sonar);
			}

			_Head = _heads[_headIndex];
		}

		internal struct PingInfo
		{
			internal IPing _Ping;

			internal Action _WhenCompleted;

			internal bool _External;
		}

		internal sealed class MasterCalculationThreadProperties : IDisposable
		{
			private CancellationTokenSource _CancellationTokenSource = new CancellationTokenSource();

			internal CancellationToken _CancellationToken;

			internal Barrier _SyncBarrier = new Barrier(0);

			internal Barrier _EndBarrier = new Barrier(0);

			internal Barrier _CancelationBarrier = new Barrier(0);

			internal object _ThreadLockObject = new object();

			internal List<SonarCalculationThreadProperties> _CalculatingThreads = new List<SonarCalculationThreadProperties>();

			internal ConcurrentQueue<IRangeData> _RangeDataQueue = new ConcurrentQueue<IRangeData>();

			internal ConcurrentQueue<IImage> _ImageXYQueue = new ConcurrentQueue<IImage>();

			internal ConcurrentQueue<IImage> _ImageRThetaQueue = new ConcurrentQueue<IImage>();

			internal MasterCalculationThreadProperties()
			{
				_CancellationToken = _CancellationTokenSource.Token;
			}

			internal void Cancel()
			{
				_CancellationTokenSource.Cancel();
			}

			internal SonarCalculationThreadProperties CreateCalculationThreadProperties()
			{
				SonarCalculationThreadProperties props = new SonarCalculationThreadProperties(this);

				_SyncBarrier.AddParticipant();
				_EndBarrier.AddParticipant();
				_CancelationBarrier.AddParticipant();

				_CalculatingThreads.Add(props);

				return props;
			}

			public void Dispose()
			{
				_SyncBarrier.Dispose();
				_EndBarrier.Dispose();
				_CancelationBarrier.Dispose();
				_CancellationTokenSource.Dispose();
			}
		}

		internal sealed class SonarCalculationThreadProperties : IDisposable
		{
			internal MasterCalculationThreadProperties _MasterProperties;

			internal BlockingCollection<PingInfo> _Queue = new BlockingCollection<PingInfo>();

			internal SonarCalculationThreadProperties(MasterCalculationThreadProperties properties)
			{
				if (properties == null)
				{
					throw new InvalidOperationException();
				}

				_MasterProperties = properties;
			}

			public void Dispose()
			{
				_Queue.Dispose();
			}
		}

		private void MasterCalculationThread()
		{
			Thread.CurrentThread.Name = "SonarController.MasterCalculationThread";

			// The registered methods are snapshotted, so threads registered after this point start
			// only on the next Start.
			ParameterizedThreadStart[] methods = _CalculationThreadMethods.ToArray();

			using (MasterCalculationThreadProperties properties = new MasterCalculationThreadProperties())
			{
				foreach (ParameterizedThreadStart method in methods)
				{
					new Thread(method) { IsBackground = true }.Start(properties.CreateCalculationThreadProperties());
				}

				CancellationToken cancellation = _CancelThreadToken.Token;

				_CancellationBarrier.AddParticipant();

				properties._SyncBarrier.AddParticipant();
				properties._EndBarrier.AddParticipant();
				
				try
				{
					while (true)
					{
						PingInfo info = _PingCollection.Take(cancellation);

						lock (properties._ThreadLockObject)
						{
							foreach (SonarCalculationThreadProperties prop in properties._CalculatingThreads)
							{
								prop._Queue.Add(info);
							}
						}

						// The master joins every worker at the sync barrier, so WhenCompleted and
						// the next request run only after all calculation actions for this ping
						// are done.
						properties._SyncBarrier.SignalAndWait();

						if (info._WhenCompleted != null)
						{
							info._WhenCompleted();
						}

						// Asks for another. AT THIS POINT THE FIRST ACTUALLY GETS PROCESSED, THE (FIRST + 1) WAS REQUESTED.
						if (!_sonar.IsFile || !IsPaused)
						{
							if (!info._External)
							{
								GetNextPing();
							}
						}

						// The end barrier holds the master until every expose action has finished,
						// so at most one ping is inside the workers at a time.
						properties._EndBarrier.SignalAndWait();
					}

				}
				catch (OperationCanceledException)
				{
					// The master joins the cancel barrier only now. It cancels the worker token
					// and then meets each worker at that barrier before the properties, including
					// the barriers, are disposed when the using block ends.
					properties._CancelationBarrier.AddParticipant();
					properties.Cancel();

					// This rendezvous with PingThread on the shared barrier makes sure both
					// threads have seen the cancellation before either one drains its collection.
					_CancellationBarrier.SignalAndWait();
					_CancellationBarrier.RemoveParticipant();

					properties._CancelationBarrier.SignalAndWait();
				}

				// drain
				while (_PingCollection.TryTake(out _)) { }
			}
		}

		private void GenericPingCalculationThread<T>(object obj, string threadName, T prop, SonarThreadDelegate<T> calculationAction, SonarThreadDelegate<T> exposeAction)
		{
			Thread.CurrentThread.Name = threadName;

			SonarCalculationThreadProperties properties = obj as SonarCalculationThreadProperties;

			if (properties == null)
			{
				throw new InvalidOperationException();
			}
			MasterCalculationThreadProperties masterProperties = properties._MasterProperties;

			if (masterProperties == null)
			{
				throw new InvalidOperationException();
			}

			while (true)
			{
				// A good place in the code for some catching, since we can exepect a race condition or two when quitting and disposing masterProperties
				try
				{
					PingInfo info = properties._Queue.Take(masterProperties._CancellationToken);

					IPing ping = info._Ping;

					bool external = info._External;

					try
					{
						try
						{
							if (calculationAction != null)
							{
								calculationAction(ref prop, ping, external);
							}
						}
						catch
						{
							Trace.TraceError("ProcessPing::{0} beforeSync exception", Thread.CurrentThread.Name);
							throw;
						}
					}
					finally
					{
						// Signalling in finally keeps the barrier phase count correct even when a
						// calculation throws. Otherwise the master and the other workers would
						// block forever at the sync barrier.
						masterProperties._SyncBarrier.SignalAndWait();
					}

					try
					{
						try
						{
							if (exposeAction != null)
							{
								exposeAction(ref prop, ping, external);
							}
						}
						catch
						{
							Trace.TraceError("ProcessPing::{0} afterSync exception", Thread.CurrentThread.Name);
							throw;
						}
					}
					finally
					{
						masterProperties._EndBarrier.SignalAndWait();
					}
				}
				catch (OperationCanceledException)
				{
					masterProperties._CancelationBarrier.SignalAndWait();

					properties.Dispose();
					break;
				}
				catch
				{
					// A worker that fails leaves all three barriers, so the remaining participants
					// no longer wait for it.
					masterProperties._CancelationBarrier.RemoveParticipant();
					masterProperties._EndBarrier.RemoveParticipant();
					masterProperties._SyncBarrier.RemoveParticipant();

					properties.Dispose();
					throw;
				}
			}
		}

		public delegate void SonarThreadDelegate<T>(ref T properties, IPing ping, bool external);

		private class PingTimeAndData
		{
			internal PingTimeAndData(IPing p, TimeSpan t)
			{
				Ping = p;
				SincePrevious = t;
			}

			internal IPing Ping { get; set; }

			internal TimeSpan SincePrevious { get; set; }
		}

		private void SyncCalculation(ref PingTimeAndData prev_args, IPing ping, bool external)
		{
			if (prev_args != null)
			{
				if (prev_args.Ping != null)
				{
					if (!external)
					{
						int delay = 0;
						int timeSincePrev = (int)(_RunningTimer.Elapsed - prev_args.SincePrevious).TotalMilliseconds;

						if (_sonar.IsFile)
						{
							if (IsRealTime && PingSpeed == 1 && !IsPaused)
							{
								// Real-time file pacing: wait for the recorded gap between the two
								// pings minus the wall time already spent since the previous one
								// was exposed. Example: stamps 0.50 s apart and 120 ms already
								// spent gives 500 - 120 = 380 ms of wait. It applies only at speed
								// 1, not paused, and for non-external pings.
								delay = (int)((ping.TimeStamp - prev_args.Ping.TimeStamp) * 1000.0) - timeSincePrev;
							}
						}
						else
						{
							if (_IsDelayingLivePings)
							{
								// Live pacing keeps pings at least RefreshRateMS apart. If more
								// time than that has already passed, delay is zero or negative and
								// no wait happens.
								delay = RefreshRateMS - timeSincePrev;
							}
						}

						if (delay > 0)
						{
							// Waiting on the event instead of sleeping lets Pause cut the wait
							// short, because setting IsPaused to true sets the event and wakes
							// this thread at once.
							_SleepEvent.Wait(delay);
						}
					}
				}
			}
		}

		private void SyncExpose(ref PingTimeAndData prev_args, IPing ping, bool external)
		{
			if (external)
			{
				IsWaitingForPing = false;
			}

			// needed since we use the previous ping since current may be noise or unusable.
			if (prev_args != null)
			{
				if (prev_args.Ping != null)
				{
					// The event reports the previous ping's timestamp with the current one,
					// because the current ping may be noise.
					_PingSync?.Invoke(this, new PingSyncEventArgs(prev_args.Ping.TimeStamp, ping.TimeStamp, prev_args.SincePrevious));
				}
			}

			// prev_args is shared across pings of this worker, so storing the current ping here
			// makes it the previous ping for the next call.
			prev_args.Ping = ping;
			prev_args.SincePrevious = _RunningTimer.Elapsed;
		}

		private void PingExpose(ref int dummy, IPing ping, bool external)
		{
			_PingReceived?.Invoke(this, new PingEventArgs(ping));
		}

		private void NavDataExpose(ref int dummy, IPing ping, bool _)
		{
			var navDataReceived = _NavDataReceived;
			if (ping.HasNavData && navDataReceived != null)
			{
				navDataReceived(this, new NavDataEventArgs(ping.PingNumber.ToString(), ping.NavDataCopy));
			}
		}

		public void ProcessPing(IPing ping, bool external = false, Action whenCompleted = null)
		{
			if (!_PingStarted)
			{
				_PingStarted = true;
			}

			_PingCollection.Add(new PingInfo() { _External = external, _WhenCompleted = whenCompleted, _Ping = ping });
		}

		/// <summary>
		/// Stops the ping and calculation threads and waits for them to end.
	    /// </summary>
		public void Stop(bool switchingHeads = false)
		{
			StopRun(switchingHeads);

			if (_PingThread != null)
			{
				_PingThread.Join();
			}

			if (_MasterCalculationThread != null)
			{
				_MasterCalculationThread.Join();
			}
		}

		/// <summary>
		/// just call StopRun, and go into non blocking mode.
		/// </summary>
		public void StopNonBlocking()
		{
			_isStopRequested = true;
			StopRun(false);
		}

		/// <summary>
		/// Waits for the thread which is running GetPings to stop.
		/// This will be useful if the app is trying to exit but
		/// must close down all the threads first.
		/// </summary>
		/// <returns>true iff the thread is stopped</returns>
		public bool WaitForStopped(int millisecondsTimeout = -1)
		{
			// If no stop has been requested, this returns at once without joining.
			if (_isStopRequested && _PingThread != null)
			{
				if (millisecondsTimeout != -1)
				{
					return _PingThread.Join(millisecondsTimeout);
				}
				else
				{
					_PingThread.Join();
				}
			}

			return true;
		}

		public event EventHandler<StopEventArgs> Disconnected
		{
			add
			{
				_Disconnected += value;
			}
			remove
			{
				_Disconnected -= value;
			}
		}

		public event EventHandler<EventArgs> Connected
		{
			add
			{
				_Connected += value;
			}
			remove
			{
				_Connected -= value;
			}
		}

		public event EventHandler<PingEventArgs> PingReceived
		{
			add
			{
				_PingReceived += value;
			}
			remove
			{
				_PingReceived -= value;
			}
		}

		public event EventHandler<PingSyncEventArgs> PingSync
		{
			add
			{
				_PingSync += value;
			}
			remove
			{
				_PingSync -= value;
			}
		}

		public event EventHandler<NavDataEventArgs> NavDataReceived
		{
			add
			{
				_NavDataReceived += value;
			}
			remove
			{
				_NavDataReceived -= value;
			}
		}

		public event EventHandler<EventArgs> PingMarkerReached
		{
			add
			{
				_OnPingMarkerReached += value;
			}
			remove
			{
				_OnPingMarkerReached -= value;
			}
		}
		# endregion

		public void Dispose()
		{
			// Threads are joined before the heads and collections are disposed, so no worker
			// touches disposed objects.
			Stop();

			foreach (IHead head in _heads)
			{
				head.Dispose();
			}

			_PingCollection.Dispose();

			_PingRequestCollection.Dispose();

			if (_CancelThreadToken != null)
			{
				_CancelThreadToken.Dispose();
			}

			_CancellationBarrier.Dispose();
			
			_SleepEvent.Dispose();
		}
	}
}

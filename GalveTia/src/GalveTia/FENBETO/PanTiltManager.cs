using System;
using System.Threading;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

using ZALVENOR;

namespace GalveTia.FENBETO
{
    /// <summary>
    /// A class that wraps ZALVENOR.PanTilt with helper functions to run pan and tilt
    /// as a background thread and support asynchronous methods.
    /// </summary>
    public sealed class PanTiltManager : IDisposable
    {
        /// <summary>
        /// Device angles are offset by 180 degrees from the coordinates this class reports, e.g. a
        /// raw pan of 200 reads as 20 when not inverted.
        /// </summary>
        private const float ROS_COORDINATE_OFFSET = 180;
        private const float PAN_MIN = 0f;
        private const float PAN_MAX = 360f;
        /// <summary>
        /// Tilt limits in raw device degrees; with the 180 offset, 110 to 245 corresponds to
        /// reported tilts of 70 down to -65.
        /// </summary>
        private const float TILT_MIN = 110f;
        private const float TILT_MAX = 245f;

        /// <summary>
        /// Starts signalled so WaitForClosingDone does not block before any worker has run; TryOpen
        /// resets it and RunWorker sets it on exit.
        /// </summary>
        private readonly ManualResetEvent m_finished = new ManualResetEvent(true);
        /// <summary>
        /// How long to wait between updates in the main loop
        /// </summary>
        private readonly int _sleepDurationMs = 10;
        private readonly PanTilt _device;
        /// <summary>
        /// Every call into the device goes through this lock, because both the worker thread and
        /// callers on other threads use the same device.
        /// </summary>
        private readonly object _DeviceLock = new object();
        private string m_port;
        private Thread m_worker;
        /// <summary>
        /// Written by callers and read by the worker loop without a lock; the loop checks it once
        /// per pass, so stopping can take up to one pass plus the sleep.
        /// </summary>
        private bool m_RequestStop;
        private bool m_Stopped;
        private bool pan_movingtolocation;
        private bool tilt_movingtolocation;

        #region variables pertaining to inverted pan

        private bool inverted;
        private int invertedModifier;

        #endregion

        /// <summary>
        /// Queues holding the commands when the main loop is busy.
        /// Higher priority commands can be put on the higher priority queue,
        /// which will be emptied first.
        /// The commands run when the background thread is free to execute another pending operation.
        /// These are low-enough latency for closed-loop control responsiveness.
        /// </summary>
        private ConcurrentQueue<Action> _setupCommands = new ConcurrentQueue<Action>();
        /// <summary>
        /// Each queue is drained by at most one command per worker pass, in the order setup,
        /// interactive, pan scan, tilt scan, stop.
        /// </summary>
        private ConcurrentQueue<Action> _interactiveCommands = new ConcurrentQueue<Action>();
        private ConcurrentQueue<Action> _scanPanCommands = new ConcurrentQueue<Action>();
        private ConcurrentQueue<Action> _scanTiltCommands = new ConcurrentQueue<Action>();
        private ConcurrentQueue<Action> _stopCommands = new ConcurrentQueue<Action>();
        private PanTiltState _panTiltState;

        /// <summary>
        /// Shadow variables holding state that is either cheap to query or for which
        /// knowing the value takes locking the mutex protecting the device.
        /// These variables are explicitly safe to query from external threads.
        /// </summary>
        private bool _supportsClosedLoopControl;
        private float _shadowClosedLoopPanSpeed;
        private float _shadowClosedLoopTiltSpeed;
        private float _shadowTiltAngle;
        private float _shadowPanAngle;

        /// <summary>
        /// Constructor for this wrapper class
        /// </summary>
        public PanTiltManager()
        {
            // The device object is created once here and reused across TryOpen and Close; only
            // Dispose releases it.
            _device = PanTilt.Create;
            IsInverted = false;
            State = PanTiltState.Invalid;
        }

        /// <summary>
        /// Returns either "PanTiltDirection.Clockwise" or "PanTiltDirection.CounterClockwise".  
        /// If we are stopped or not moving pan, will return "PanTiltDirection.Invalid"
        /// </summary>
        public PanTiltDirection PanDirection { get; private set; }

        /// <summary>
        /// Returns a string corresponding to the current state of the PanTilt class.  This is
        /// useful to determine if we have been stopped or if the PanTilt class is moving.
        /// </summary>
        public PanTiltState State
        {
            get { return _panTiltState; }
            private set { _panTiltState = value; }
        }

        /// <summary>
        /// Returns the serial port that the PanTilt device is connected on
        /// </summary>
        public string Port
        {
            get { return this.m_port; }
            set { this.m_port = value; }
        }

        /// <summary>
        /// Returns the inverted status of the pan and tilt axes.
        /// </summary>
        public bool IsInverted
        {
            get { return inverted; }
            set
            {
                inverted = value;
                // Multiplier applied to reported angles: 1 normally, -1 when inverted, so an
                // inverted pan of raw 200 reads as -20.
                if (!inverted)
                    invertedModifier = 1;
                else
                    invertedModifier = -1;
            }
        }

        /// <summary>
        /// Returns a bool if the PanTilt device is connected on a valid port
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return State == PanTiltState.Connected
                    || State == PanTiltState.Moving
                    || State == PanTiltState.Stopped
                    || State == PanTiltState.SlippedOrStalled;
            }
        }

        /// <summary>
        /// Returns a bool if the PanTilt device supports closed-loop control
        /// </summary>
        public bool SupportsClosedLoopControl
        {
            get
            {
                return IsConnected && _supportsClosedLoopControl;
            }
        }

        /// <summary>
        /// Returns the hardware delay in milliseconds between when the PanTilt hardware initiates a request
        /// for angle data and actually receives the request.  This function response time does not vary much
        /// depending on the device speed, and so determines the frame rate of the closed loop control.
        /// </summary>
        public int CommDelayMs
        {
            get
            {
                // Returns 9999 when not connected and -1 after an error, so callers must treat
                // both as invalid delays.
                if (!IsConnected)
                    return 9999;
                try
                {
                    lock (_DeviceLock)
                    {
                        return _device.HardwareCommDelayMilliseconds;
                    }
                }
                catch (Exception e)
                {
                    ErrorOccurred(this, new ExceptionEventArgs(e));
                    return -1;
                }
            }
        }

        /// <summary>
        /// When in "Closed Loop" mode, this will set the speed of the pan axis in degrees/sec
        /// The allowed range of pan speeds is in [1, 30]
        /// </summary>
        public float ClosedLoopPanSpeed
        {
            get
            {
                return _shadowClosedLoopPanSpeed;
            }
            set
            {
                _shadowClosedLoopPanSpeed = value;
                // The shadow speed is always updated, but the device is only told when closed-loop
                // control is enabled, which TryOpen sets.
                if (_supportsClosedLoopControl)
                    _setupCommands.Enqueue(() =>
                    {
                        lock (_DeviceLock)
                        {
                            // The axis is stopped before its speed changes, so setting a speed
                            // also halts any motion in progress on that axis.
                            _device.Stop(Axis.Pan);
                            _device.SetSpeed(Axis.Pan, value);
                        }
                    });
            }
        }

        /// <summary>
        /// When in "Closed Loop" mode, this will set the speed of the tilt axis in degrees/sec.
        /// The allowed range of tilt speeds is in [1, 30]
        /// </summary>
        public float ClosedLoopTiltSpeed
        {
            get
            {
                return _shadowClosedLoopTiltSpeed;
            }
            set
            {
                _shadowClosedLoopTiltSpeed = value;
                if (_supportsClosedLoopControl)
                    _setupCommands.Enqueue(() =>
                    {
                        lock (_DeviceLock)
                        {
                            _device.Stop(Axis.Tilt);
                            _device.SetSpeed(Axis.Tilt, value);
                        }
                    });
            }
        }

        public float ClosedLoopSpeed
        {
            get
            {
                // Reads only the pan speed; the tilt speed can differ if it was set on its own.
                return ClosedLoopPanSpeed;
            }
            set
            {
                ClosedLoopPanSpeed = value;
                ClosedLoopTiltSpeed = value;
            }
        }

        /// <summary>
        /// Returns the last known tilt angle of the device in degrees
        /// </summary>
        public float TiltAngle
        {
            get { return _shadowTiltAngle; }
        }

        /// <summary>
        /// The blocking version of getting the latest value of TiltAngle
        /// </summary>
        public float GetTiltAngleBlocking()
        {
            if (!IsConnected)
                return 0f;
            try
            {
                float temp;
                lock (_DeviceLock)
                {
                    temp = _device.GetAngle(Axis.Tilt);
                    // Tilt is negated in addition to the offset, so raw 200 reads as -20 and raw
                    // 160 reads as 20 when not inverted.
                    _shadowTiltAngle = -(temp - ROS_COORDINATE_OFFSET) * invertedModifier;
                }
                return _shadowTiltAngle;
            }
            catch (SdkException e)
            {
                ErrorOccurred(this, new ExceptionEventArgs(e));
                State = PanTiltState.ErrorState;
                // On a device error this returns 1000, outside any valid angle, and moves the
                // state to ErrorState, which makes IsConnected false.
                return 1000;
            }
        }

        /// <summary>
        /// Returns the last known pan angle of the device in degrees
        /// </summary>
        public float PanAngle
        {
            get { return _shadowPanAngle; }
        }

        /// <summary>
        /// The blocking version of getting the latest value of PanAngle
        /// </summary>
        public float GetPanAngleBlocking()
        {
            if (!IsConnected)
                return 0f;
            try
            {
                float temp;
                lock (_DeviceLock)
                {
                    temp = _device.GetAngle(Axis.Pan);
                    // Pan is the raw angle minus 180, flipped in sign when inverted, e.g. raw 90
                    // reads as -90 normally and as 90 inverted.
                    _shadowPanAngle = (temp - ROS_COORDINATE_OFFSET) * invertedModifier;
                }
                return _shadowPanAngle;
            }
            catch (SdkException e)
            {
                ErrorOccurred(this, new ExceptionEventArgs(e));
                State = PanTiltState.ErrorState;
                return 1000;
            }
        }

        /// <summary>
        /// Tries to open the PanTilt device.  Returns
        /// True if we can connect to the specified port.  
        /// False if the port is invalid
        /// </summary>
        public bool TryOpen()
        {
            if (string.IsNullOrEmpty(Port))
                throw new ArgumentException("Port must be a valid string");

            // Acquire a lock before opening the port since it could take
            // some time and we don't want ANY other lock recursion in the class
            lock (_DeviceLock)
            {
                // Returns false without changing state or starting a worker if the port cannot be
                // opened.
                if (!_device.TryOpenFast(Port))
                    return false;
            }

            // Set the variable "state" to connected
            State = PanTiltState.Connected;
            // The finish signal and stop flags are reset before the worker starts so a previous
            // close does not make it exit at once.
            m_finished.Reset();
            m_Stopped = false;
            m_RequestStop = false;

            // Create the background thread
            m_worker = new Thread(RunWorker);
            m_worker.Name = "PanTiltManager RunWorker";
            m_worker.IsBackground = true;

            // These are the shadow values, so on a fresh connection they hold the last values read
            // before, or 0.
            float initial_pan = PanAngle;
            float initial_tilt = TiltAngle;

            _supportsClosedLoopControl = true;

            // Tell the world that pan and tilt just started up and are connected
            if (Connected != null)
                Connected(this, new PanTiltEventArgs(initial_pan, initial_tilt, State));
            // The Connected event is raised before the worker starts, on the calling thread.
            m_worker.Start();
            return true;
        }

        private void CloseOptionallyAsync(bool is_async)
        {
            // Tell the background thread to stop
            if (!m_Stopped)
            {
                m_RequestStop = true;
            }
            // Fetch these angles safely from the calling thread
            // These will be the last known values when the device was running
            float pan = PanAngle;
            float tilt = TiltAngle;
            // Tell the background thread to finish up and then close
            Task t = new Task(() =>
            {
            // The device is closed only if the worker finished within 5 seconds; after a timeout
            // the port stays open while the state still becomes Disconnected.
            if (WaitForClosingDone(5000))
            {
                lock (_DeviceLock)
                {
                    _device.Close();
                }
            }
            else
            {
                Trace.TraceError("PanTiltManager: Timed out waiting for worker thread to finish");
            }
            // Tell the world that pan and tilt have been closed and are NOT connected
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                State = PanTiltState.Disconnected;
                if (Disconnected != null)
                    Disconnected(this, new PanTiltEventArgs(pan, tilt, State));
            }));
            });
            t.Start();
            if (!is_async)
                t.Wait();
        }

        /// <summary>
        /// Stops the background thread and closes the port.  Fires the Disconnected event
        /// </summary>
        public void CloseAsync()
        {
            CloseOptionallyAsync(true);
        }

        /// <summary>
        /// Stops the background thread and closes the port.  Fires the Disconnected event
        /// </summary>
        public void Close()
        {
            CloseOptionallyAsync(false);
        }

        /// <summary>
        /// Blocks until the connection has fully closed
        /// </summary>
        public bool WaitForClosingDone(int millisecondsTimeout = -1)
        {
            // Without a pending stop request this does not wait; it returns whether the state has
            // left Connected or the worker has finished.
            if (m_RequestStop)
            {
                if (millisecondsTimeout != -1)
                    return m_finished.WaitOne(millisecondsTimeout);
                else
                {
                    m_finished.WaitOne();
                    return true;
                }
            }
            else { return State != PanTiltState.Connected || m_finished.WaitOne(0); }
        }

        /// <summary>
        /// Sends a stop command to a specifed axis which stops movement.  Appends a command to be executed by the background thread
        /// </summary>
        private void StopAxis(Axis axis)
        {
            if (!IsConnected)
                return;
            // Append to the queue of stop commands which gets peeked at by the background worker
            _stopCommands.Enqueue(() =>
            {
                lock (_DeviceLock)
                {
                    _device.Stop(axis);
                }
                State = PanTiltState.Stopped;
                PanDirection = PanTiltDirection.Invalid;
            });
        }

        public void StopPan()
        {
            StopAxis(Axis.Pan);
        }

        public void StopTilt()
        {
            StopAxis(Axis.Tilt);
        }

        public void Stop()
        {
            StopPan();
            StopTilt();
        }

        public void EmergencyStop()
        {
            if (!IsConnected)
                return;
            // Unlike the other commands this runs at once on the calling thread, waiting for the
            // device lock instead of the queue.
            lock (_DeviceLock)
            {
                _device.EmergencyStop();
            }
        }

        private static void EnqueueIfEmpty(
            ConcurrentQueue<Action> queue, Action action)
        {
            // Drops the new action while one is still pending, so repeated move requests are not
            // replayed after a slow pass.
            if (queue.Count > 0)
                return;
            queue.Enqueue(action);
        }

        public bool GetIsConnected()
        {
            return IsConnected;
        }

        /// <summary>
        /// Sends a move command to a specified axis at a specified speed in a specified direction.  
        /// Appends a command to be executed by the background thread
        /// </summary>
        private void BeginMoveDirection(Axis axis, float degreesPerSecond, PanTiltDirection dir)
        {
            if (dir == PanTiltDirection.Invalid)
                throw new ArgumentException("Direction is invalid");
            EnqueueIfEmpty(_interactiveCommands, () =>
            {
                // Checked when the command runs, not when it is queued, so a command queued before
                // a disconnect does nothing.
                if (!IsConnected)
                    return;

                // The direction as asked, before any inversion.
                if (axis == Axis.Pan)
                    PanDirection = dir;

                // Inversion swaps the direction for both axes, including tilt up and down.
                if (IsInverted)
                {
                    if (dir == PanTiltDirection.CounterClockwise)
                        dir = PanTiltDirection.Clockwise;
                    else
                        dir = PanTiltDirection.CounterClockwise;
                }

                lock (_DeviceLock)
                {
                    // Choose to move in the correct direction depending on the value of dir
                    if (dir == PanTiltDirection.CounterClockwise)
                        _device.BeginMoving(axis, degreesPerSecond, Direction.CounterClockwise);
                    else
                        _device.BeginMoving(axis, degreesPerSecond, Direction.Clockwise);
                }
                State = PanTiltState.Moving;
            });
        }

        /// <summary>
        /// Move Pan at X speed in the clockwise direction
        /// </summary>
        public void MovePanCW(float degreesPerSecond)
        {
            BeginMoveDirection(Axis.Pan, degreesPerSecond, PanTiltDirection.Clockwise);
        }

        /// <summary>
        /// Move Pan at X speed in the counterclockwise direction
        /// </summary>
        public void MovePanCCW(float degreesPerSecond)
        {
            BeginMoveDirection(Axis.Pan, degreesPerSecond, PanTiltDirection.CounterClockwise);
        }

        /// <summary>
        /// Move Tilt up at X speed
        /// </summary>
        public void TiltUp(float degreesPerSecond)
        {
            BeginMoveDirection(Axis.Tilt, degreesPerSecond, PanTiltDirection.CounterClockwise);
        }

        /// <summary>
        /// Move Tilt down at X speed
        /// </summary>
        public void TiltDown(float degreesPerSecond)
        {
            BeginMoveDirection(Axis.Tilt, degreesPerSecond, PanTiltDirection.Clockwise);
        }

        /// <summary>
        /// Move Pan to specified absolute pan angle
        /// Appends a command to be executed by the background thread
        /// </summary>
        public void MovePanAbsolute(float deg)
        {
            EnqueueIfEmpty(_scanPanCommands, () =>
            {
                if (!IsConnected)
                    return;

                lock (_DeviceLock)
                {
                    _device.Stop(Axis.Pan);
                }
                // Inverse of the pan reading: a request of 20 becomes raw 200 normally and raw 160
                // inverted.
                float destAngle = deg * invertedModifier + ROS_COORDINATE_OFFSET;

                // We must have the lock to call this function
                lock (_DeviceLock)
                {
                    _device.MoveToAngle(Axis.Pan, destAngle);
                }
                State = PanTiltState.Moving;


                // Marks a pending move so the worker raises DoneMoving once the device reports no
                // async command in progress.
                pan_movingtolocation = true;
            });
        }

        /// <summary>
        /// Move Tilt to specified absolute tilt angle
        /// Appends a command to be executed by the background thread
        /// </summary>
        public void MoveTiltAbsolute(float deg)
        {
            // Unlike pan, connection is checked at queue time, so this command still runs if the
            // device disconnects before the worker reaches it.
            if (!IsConnected)
                return;
            EnqueueIfEmpty(_scanTiltCommands, () =>
            {
                lock (_DeviceLock)
                {
                    _device.Stop(Axis.Tilt);
                }

                // Inverse of the tilt reading: a request of 20 becomes raw 160 normally. The raw
                // angle is kept within the tilt limits.
                float destAngle = Math.Max(TILT_MIN, Math.Min(TILT_MAX, -deg * invertedModifier + ROS_COORDINATE_OFFSET));

                // We must have the lock to call this function
                lock (_DeviceLock)
                {
                    _device.MoveToAngle(Axis.Tilt, destAngle);
                }
                State = PanTiltState.Moving;

                tilt_movingtolocation = true;
            });
        }

        // This worker function will complete and tell this wrapper class when the connection to the PanTilt
        // device has been closed.
        private void RunWorker(object data)
        {
            try
            {
                RunInnerLoop(data);
            }
            finally
            {
                m_finished.Set();
                // Clearing the request here lets WaitForClosingDone fall back to the state check
                // after the worker ends.
                m_RequestStop = false;
            }
        }

        private void PeekDoAndThenPopCommand(ConcurrentQueue<Action> commands, bool is_async)
        {
            Action peek_command;
            if (commands.TryPeek(out peek_command))
            {                                                  // See if there's no work outstanding in the background.  So its safe to add a new async job
                // Async-flagged commands wait in the queue while the device is still running a
                // previous async command; the command stays at the head and is tried again next
                // pass.
                if (!is_async || !AsyncCommandInProgress())
                {
                    // Since its OK to do the AsyncCommand now, do the peeked job from the caller thread.
                    // A failing device call is reported, as this background thread cannot throw.
                    try
                    {
                        peek_command();
                    }
                    catch (Exception e)
                    {
                        ErrorOccurred(this, new ExceptionEventArgs(e));
                    }
                    // Finally pop the command from the queue since that job is now claimed 
                    // by this thread
                    Action result;
                    // The command is removed only after it runs, so callers that check Count see
                    // the queue as busy while it executes.
                    if (!commands.TryDequeue(out result))                     // remove the first element
                    {
                        // This code path indicates that this loop is the only place that commands are dequeued
                        throw new InvalidOperationException("Another location must have dequeued from this PanTilt command queue");
                    }
                }
            }
        }

        private bool AsyncCommandInProgress()
        {
            lock (_DeviceLock)
            {
                return _device.IsAsyncCommandInProgress();
            }
        }

        private void RunInnerLoop(object data)
        {
            Stopwatch _frameTimer = new Stopwatch();
            _frameTimer.Start();
            Dispatcher dispatcher = Application.Current.Dispatcher;
            float last_pan = 0;
            float last_tilt = 0;
            while (true)
            {
                if (m_RequestStop)
                {
                    m_Stopped = true;
                    break;
                }
                // By peeking/running/popping we allow for the possibility that work will be added
                // to the queue from outside threads while we remain in the loop
                PeekDoAndThenPopCommand(_setupCommands, false);
                PeekDoAndThenPopCommand(_interactiveCommands, false);
                PeekDoAndThenPopCommand(_scanPanCommands, true);
                PeekDoAndThenPopCommand(_scanTiltCommands, true);
                PeekDoAndThenPopCommand(_stopCommands, false);
                // Angles are read every pass whether or not anything moved, each taking the device
                // lock.
                var current_pan = GetPanAngleBlocking();
                var current_tilt = GetTiltAngleBlocking();
                _frameTimer.Restart();
                // DoneMoving fires only on the pass after the device has no async command in
                // progress, and once for both axes when they finish together.
                if (_supportsClosedLoopControl && !AsyncCommandInProgress())
                {
                    bool changed = false;
                    if (pan_movingtolocation)
                    {
                        changed = true;
                        pan_movingtolocation = false;
                        State = PanTiltState.Stopped;
                    }
                    if (tilt_movingtolocation)
                    {
                        changed = true;
                        tilt_movingtolocation = false;
                        State = PanTiltState.Stopped;
                    }
                    if (changed)
                    {
                        // fire any events relevant to the frame update from the dispatcher
                        dispatcher.BeginInvoke((Action)(() =>
                        {
                            if (DoneMoving != null)
                                DoneMoving(this, new PanTiltEventArgs(current_pan, current_tilt, State));
                        }));
                    }
                }
                // Exact float comparison: any change in a reading, even an error value of 1000,
                // raises PanOrTiltAngleChanged.
                if (current_pan != last_pan || current_tilt != last_tilt)
                {
                    // fire any events relevant to the frame update from the dispatcher
                    dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (PanOrTiltAngleChanged != null)
                            PanOrTiltAngleChanged(this, new PanTiltEventArgs(current_pan, current_tilt, State));
                    }));
                }
                last_pan = current_pan;
                last_tilt = current_tilt;
                if (_sleepDurationMs > 1)
                    Thread.Sleep(_sleepDurationMs);
            }
        }

        #region events
        /// <summary>
        /// Use this event to monitor the current pan and tilt angles.  
        /// The angle changed event fires whenever pan, tilt, or direction has changed
        /// </summary>
        public event EventHandler<PanTiltEventArgs> PanOrTiltAngleChanged = new EventHandler<PanTiltEventArgs>((_, __) => { });
        /// <summary>
        /// Use this event to determine when the PanTilt is done moving.  
        /// This typically signifies the PanTilt has reached a scan limit or you asked it to move to a certain angle, and
        /// it is now done moving
        /// </summary>
        public event EventHandler<PanTiltEventArgs> DoneMoving = new EventHandler<PanTiltEventArgs>((_, __) => { });
        /// <summary>
        /// Use this event to know when the PanTilt device has connected successfully
        /// </summary>
        public event EventHandler<PanTiltEventArgs> Connected = new EventHandler<PanTiltEventArgs>((_, __) => { });
        /// <summary>
        /// Use this event to know when the close command (or CloseAsync) has finished
        /// </summary>
        public event EventHandler<PanTiltEventArgs> Disconnected = new EventHandler<PanTiltEventArgs>((_, __) => { });
        /// <summary>
        /// Use this event to know when the PanTilt device has stalled while trying to move.  
        /// This typically happens when large forces are applied by surrounding objects.
        /// NOTE: this class does not currently raise this event.
        /// </summary>
        public event EventHandler<PanTiltEventArgs> Stalled = new EventHandler<PanTiltEventArgs>((_, __) => { });
        /// <summary>
        /// Use this event to find out about errors.  These are typically dispatched from the background thread
        /// which cannot throw exceptions to the caller without crashing the app.  Instead, the exception comes
        /// back through this event
        /// </summary>
        public event EventHandler<ExceptionEventArgs> ErrorOccurred = new EventHandler<ExceptionEventArgs>((_, __) => { });

        #endregion events

        public void Dispose()
        {
            // Does not stop the worker; Close should be called first so the loop is not left using
            // a disposed device.
            m_finished.Dispose();
            lock (_DeviceLock)
            { 
                _device.Dispose();
            }
        }
    }
}

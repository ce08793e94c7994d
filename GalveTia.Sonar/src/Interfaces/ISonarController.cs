using System;

namespace GalveTia.Sonar.Interfaces
{
    // Interface for accessing the sonar player via the SDK.
    public interface ISonarController : IDisposable
    {
        // Flag for telling the player whether or not to loop its file when it reaches the end.
        bool IsPlaybackOneTime { get; set; }

        // Flag to tell whether the player is running or not.
        bool IsRunning { get; }

        // Flag to tell whether the player is paused or not.
        bool IsPaused { get; }

        // Flag to tell whether the player is waiting for a ping in real-time mode.
        bool IsWaitingForPing { get; } 

        // Flag to tell whether the player is in real time mode.
        bool IsRealTime { get; set; }

        // The number of pings in the currently open file.
        int PingCount { get; }

        // Speed of the linear playback in ms.
        int PingSpeed { get; }

        /// <summary>
        /// Gets or sets the current playback position in the file.
        /// </summary>
        /// <remarks>
        /// The valid range of this parameter is dependent on the browse mode, always check the amount of Pings available.
        /// </remarks>
        int PingIndex { get; set; }

        /// <summary>
        /// These events fire on the thread the player uses, so WPF handlers may need to marshal to
        /// the UI thread.
        /// </summary>
        event EventHandler<PingEventArgs> PingReceived;
        event EventHandler<PingSyncEventArgs> PingSync;
        event EventHandler<NavDataEventArgs> NavDataReceived;
        event EventHandler<EventArgs> PingMarkerReached;
        event EventHandler<StopEventArgs> Disconnected;
        event EventHandler<EventArgs> Connected;

        // Frame number to start at.
        int StartPingNr { get; set; }

        // Frame number to stop at.
        int StopPingNr { get; set; }

        // Not supported on DualFrequencyPlayer
        void GetPing(int ping, Action whenArrived);

        // Asynchronous stop.
        void Pause();

        // Plays the file asynchronously at the speed provided.
        void PlayAtSpeed(int Speed);

        // Changes the frame rate of the player
        void ChangePlaybackSpeed(int Speed);

        // The Sonar object underlying this Player
        ISonar Sonar { get; }

        // Access the current head / frequency of playback
        IHead CurrentHead { get; }
    }
}

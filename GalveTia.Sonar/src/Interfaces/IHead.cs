using System;

namespace GalveTia.Sonar.Interfaces
{
    /// <summary>
    /// A head of a sonar: its settings and its pings.
    /// </summary>
    public interface IHead : IDisposable
    {
        /// <summary>
        /// Goes up each time the head is reconnected; image generators made before are stale.
        /// </summary>
        int Incarnation { get; }
        int HeadID { get; }
        string HeadName { get; set; }
        int PingCount { get; }
        int CenterFreq { get; }
        float HeadingOffset { get; }
        float MinimumRange { get; }
        float MaximumRange { get; }
        float StartRange { get; set; }
        float StopRange { get; set; }
        float MinStartStopDistance { get; set; }
        int SoundSpeed { get; set; }
        /// <summary>
        /// Milliseconds between pings.
        /// </summary>
        int PingInterval { get; set; }
        float GainAdjustment { get; set; }
        float TVGSlope { get; set; }
        bool SupportsAlternatePingMode { get; }
        bool AlternatePingModeEnabled { get; set; }

        /// <summary>
        /// A file head's ping by number; -1 asks a live head for its next ping.
        /// </summary>
        IPing GetPing(int ping_num);
        IPing GetPingMulticast(int ping_num);
        IPing ListenForPingMulticast();
        void PutPing(IPing ping);
        void Reconnect(ISonar sonar);
        IImageGenerator CreateImageGenerator();
    }
}

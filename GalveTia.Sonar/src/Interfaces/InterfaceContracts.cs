/*
 * Declares two internal abstract classes that implement the image-generator and sonar-controller
 * interfaces with inert bodies. Their void methods do nothing, and their getters return null,
 * zero, false or fixed constants. Their auto-properties simply keep what is assigned. The six
 * controller events are declared but never raised in this code.
 */
using System;
using System.Diagnostics.Contracts;

namespace GalveTia.Sonar.Interfaces
{
    abstract class ContractForIImageGenerator : IImageGenerator
    {
        public int MapAlgorithm { get; set; }
        /// <summary>
        /// Both image methods, like GetRangeData, return null whatever ping or color mapper is
        /// passed.
        /// </summary>
        public IImage GetImageRTheta( IPing ping, IColorMapper ColorMapper ) { return null; }
        public IImage GetImageXY( IPing ping, IColorMapper ColorMapper ) { return null; }
        public IRangeData GetRangeData( IPing ping ) { return null; }
        
        public void SetXYImageSize( int width, int height ) {}
        public void SetRThetaImageWidth( int width ) {}
        public void SetRangeResolution( float resolution ) {}
        public void SetAutoRangeResolution() {}
        public void SetImageFilterFlags( ImageFilter filter ) {}
        public void SetRangeDataThreshold( ushort threshold ) {}
        public IHead Head { get { return null; } }
        public void Dispose() { }
    }

    abstract class ContractForISonarController : ISonarController
    {
        public bool IsPlaybackOneTime { get; set; }
        #region Routine Functions
        public void ChangePlaybackSpeed( int Speed ) { }
        public void GetPing( int ping, Action whenArrived ) { }
        public void Pause(){}
        public void PlayAtSpeed( int Speed ){}
        public void Dispose() { }
        #endregion
        #region Public Properties
        public bool IsPaused { get { return false; } }
        public bool IsRealTime { get; set; }
        public bool IsRunning { get; set; }
        public bool IsWaitingForPing { get { return false; } }
        public IHead CurrentHead { get { return null; } }
        /// <summary>
        /// PingCount reads 0 while PingSpeed reads 1, and neither can be set.
        /// </summary>
        public int PingCount { get { return 0; } }
        public int PingSpeed { get { return 1; } }
        public int PingIndex { get; set; }
        /// <summary>
        /// StartPingNr and StopPingNr discard assigned values and always read 0, unlike PingIndex,
        /// whose auto-property keeps what is set.
        /// </summary>
        public int StartPingNr { get { return 0; } set { } }
        public int StopPingNr { get { return 0; } set { } }
        public ISonar Sonar { get { return null; } }
        #endregion

        #region Events
        public event EventHandler<NavDataEventArgs> NavDataReceived;
        public event EventHandler<PingEventArgs> PingReceived;
        public event EventHandler<PingSyncEventArgs> PingSync;
        public event EventHandler<EventArgs> PingMarkerReached;
        public event EventHandler<StopEventArgs> Disconnected;
        public event EventHandler<EventArgs> Connected;
        #endregion


    }
}

using System;

namespace GalveTia.Sonar.Interfaces
{
    /// <summary>
    /// Reads navigation sentences (NMEA) from a port.
    /// </summary>
    public interface INavController : IDisposable
    {
        void Initialize(string port, uint BPS, int databits, int parity, int stopbits, int flowcontrol);
        /// <summary>
        /// A NavControllerDefs.NMEA_* code.
        /// </summary>
        void enableMessage(int message_type);
        void Start();
        void Stop();
        /// <summary>
        /// Waits for the next sentence and gives its navigation data.
        /// </summary>
        INavData getNewMessage();
    }
}

using System;
using GalveTia.Unit;

namespace GalveTia.Sonar.Interfaces
{
    // Interface for accessing sonars via the SDK.
    public interface ISonar : IDisposable
    {
        /// <summary>
        /// Creates a new file with for the sonar.
        /// </summary>
        /// <param name="file_name">File name.</param>
        /// <param name="src">Source sonar.</param>
        /// <param name="create_params">Create params.</param>
        void CreateFile(string file_name, ISonar src, string create_params);

        /// <summary>
        /// Reverses EnableExternalHardwareTrigger; check SupportsExternalHardwareTrigger before
        /// using either call.
        /// </summary>
        void DisableExternalHardwareTrigger();

        /// <summary>
        /// Writes the sonar contents to the given file path.
        /// </summary>
        void DumpToFile(string file);

        /// <summary>
        /// The unit of the delay is not fixed by this interface.
        /// </summary>
        void EnableExternalHardwareTrigger(int delay);

        /// <summary>
        /// Gets the number of event mark objects stored in the Sonar.
        /// </summary>
        int EventMarkCount { get; }

        /// <summary>
        /// Gets the integer value that the sonar returns for file size. Implementations set this value to INT_MAX if the operation would overflow.
        /// </summary>
        int FileSize { get; }

        /// <summary>
        /// Returns a string representation of the firmware revision of the sonar.
        /// </summary>
        string FirmwareRevision { get; }

        /// <summary>
        /// Valid indexes run from 0 to EventMarkCount - 1, and the object returned is a copy.
        /// </summary>
        IEventMark GetEventMarkCopy(int index);

        /// <summary>
        /// Gets the specified sonar <see cref="Head"/>.
        /// </summary>
        IHead GetHead(int head_num);

        /// <summary>
        /// Retrieve a copy of the NavData object at the specified index.
        /// </summary>
        INavData GetNavDataCopy(int index);

        /// <summary>
        /// Retrieve a copy of the Orientation object at the specified index.
        /// </summary>
        IOrientation GetOrientationCopy(int index);
        
        /// <summary>
        /// Gets the number of Head objects available.
        /// </summary>
        int HeadCount { get; }
        
        /// <summary>
        /// Gets or sets a flag to indicate if the sonar should control its own source level.
        /// </summary>
        bool IsAutoSourceLevelEnabled {
             // Relevant only when SupportsSourceLevelControl is true.
             get;
             set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        bool IsConnected {
            // Read-only; connection state changes through Open and Reopen.
            get;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a file.
        /// </summary>
        bool IsFile {
            // Separates recorded file playback from a live device.
            get;
        }

        /// <summary>
        /// Gets the number of NavData objects contained in the sonar
        /// </summary>
        int NavDataCount { get; }

        /// <summary>
        /// Holds the addressing settings that decide which INetworkSettings fields are ignored.
        /// </summary>
        INetworkSettings NetworkSettings {
            get;
            set;
        }

        /// <summary>
        /// Reopen repeats the type and parameters passed in the last call to Open.
        /// </summary>
        void Open(string type, string type_params);

        /// <summary>
        /// Calls Open with the same params as the last call to Open.
        /// </summary>
        void Reopen();

        /// <summary>
        /// Gets the number of orientation objects contained in the sonar.
        /// </summary>
        int OrientationCount { get; }

        /// <summary>
        /// Adds an event mark, which raises EventMarkCount by one.
        /// </summary>
        void PutEventMark(string key, string text);

        /// <summary>
        /// Adds navigation data; the stored entries are read back through GetNavDataCopy and
        /// counted by NavDataCount.
        /// </summary>
        void PutNavData(INavData nav_data);

        /// <summary>
        /// Adds an orientation record; stored records are read back through GetOrientationCopy and
        /// counted by OrientationCount.
        /// </summary>
        void PutOrientation(IOrientation orient);

        // Changes the sonar configuration and liveness settings to the factory default, resets the sonar.
        void RevertFactorySettings();

        // Serial number for the sonar, displayed in machine status tooltip.
        string SerialNumber {
            // Read-only string.
            get;
        }

        /// <summary>
        /// Gets or sets the name of our sonar.
        /// </summary>
        /// <value>A string containing the sonar name.</value>
        string SonarName {
            // Writable, unlike SerialNumber.
            get;
            set;
        }

        /// <summary>
        /// Gets the sonar's model name for now a string system but could be converted to int-enum in the future
        /// The Echoscope Model looks like E1R or E1M, this displays only Model Number E1, any title appended after R or M is ignored
        /// </summary>
        string SonarModelName { get; }

        // Get or set the source level of the sonar.
        float SourceLevel {
            // Gated by SupportsSourceLevelControl; automatic control is set through
            // IsAutoSourceLevelEnabled.
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance supports external hardware trigger.
        /// </summary>
        bool SupportsExternalHardwareTrigger {
            // Guards EnableExternalHardwareTrigger and DisableExternalHardwareTrigger.
            get;
        }

        /// <summary>
        /// Gets a value indicating that the sonar implementation supports Multicast streaming.
        /// </summary>
        bool SupportsMulticast {
            // Check this before relying on IPv4MulticastAddress in NetworkSettings.
            get;
        }

        /// <summary>
        /// Gets a value indicating whether this instance supports source level control.
        /// </summary>
        bool SupportsSourceLevelControl {
            // Tells whether SourceLevel and IsAutoSourceLevelEnabled can be used.
            get;
        }

        /// <summary>
        /// Gets a value indicating whether this instance supports target tracking.
        /// </summary>
        bool SupportsTargetTracking {
            // Capability flag with no matching member on this interface.
            get;
        }

        /// <summary>
        /// Returns the temperature that was requested from the sonar.
        /// </summary>
        Checked<float> GetTemperature();

        /// <summary>
        /// Synchronous request for the sonars temperature.
        /// </summary>
        void RequestTemperatureBlocking();

        /// <summary>
        /// Get the number of PingView objects in the sonar.
        /// </summary>
        int TimeIndexedPingCount { get; }

        // Determines how we handle timestamps on incoming packets.
        bool TimestampsUseLocalClock {
            // Selects whether incoming packets are stamped with the local clock.
            get;
            set;
        }
    }
}

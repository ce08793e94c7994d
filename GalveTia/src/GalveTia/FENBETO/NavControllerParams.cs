/*
 * Holds the serial-port settings and the set of enabled NMEA sentences for a navigation device.
 * The constructor fills in defaults and builds a fixed, read-only map from each NMEAString flag to
 * its NavControllerDefs integer. Init later replaces the port settings and sets Initialized. The
 * enable, disable and query methods treat NMEAString as bit flags combined in EnabledStrings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalveTia.Sonar.Interfaces;

namespace GalveTia.FENBETO
{
    /// <summary>
    /// Container for parameters used to initialize an Attitude nav device (including PanTilt + ROS)
    /// </summary>
    public class NavControllerParams
    {
        public string Port { get; private set;}
        public uint Baud { get; private set; }
        public DataBitsOptions DataBits { get; private set; }
        public ParityOptions Parity { get; private set; }
        public StopBitsOptions StopBits { get; private set; }
        public FlowCtrlOptions FlowControl { get; private set; }
        public NMEAString EnabledStrings { get; private set; }
        public bool Initialized { get; private set; }

        /// <summary>
        /// Callers only get the read-only Dictionary wrapper over this map, so they cannot add or
        /// remove entries.
        /// </summary>
        private Dictionary<NMEAString, int> dict;
        public ReadOnlyDictionary<NMEAString, int> Dictionary { get; private set; }
        public NavControllerParams()
        {
            Port = "";
            Baud = 0;
            DataBits = DataBitsOptions.DataBits8;
            Parity = ParityOptions.PARITY_NONE;
            StopBits = StopBitsOptions.STOP_1;
            FlowControl = FlowCtrlOptions.FlowNone;
            EnabledStrings = NMEAString.NONE;
            Initialized = false;
            dict = new Dictionary<NMEAString, int>();
            // Add throws on a duplicate key, so each flag may be listed only once.
            dict.Add(NMEAString.GGA, NavControllerDefs.NMEA_GGA);
            dict.Add(NMEAString.RMC, NavControllerDefs.NMEA_RMC);
            dict.Add(NMEAString.RMC_COG, NavControllerDefs.NMEA_RMC_COG);
            dict.Add(NMEAString.GLL, NavControllerDefs.NMEA_GLL);
            dict.Add(NMEAString.ZDA, NavControllerDefs.NMEA_ZDA);
            dict.Add(NMEAString.HDG, NavControllerDefs.NMEA_HDG);
            dict.Add(NMEAString.HDT, NavControllerDefs.NMEA_HDT);
            dict.Add(NMEAString.DBS, NavControllerDefs.NMEA_DBS);
            dict.Add(NMEAString.DBT, NavControllerDefs.NMEA_DBT);
            dict.Add(NMEAString.HDM, NavControllerDefs.NMEA_HDM);
            Dictionary = new ReadOnlyDictionary<NMEAString, int>(dict);
        }

        public void enableString(NMEAString s)
        {
            // Bitwise OR sets the bits of s, so enabling GGA and then RMC gives GGA|RMC, and
            // enabling twice changes nothing.
            EnabledStrings |= s;
        }
        public bool stringEnabled(NMEAString s)
        {
            // Returns true if any bit of s is set, so for a combined mask one enabled sentence is
            // enough.
            return ((EnabledStrings & s) != NMEAString.NONE);
        }
        public void disableString(NMEAString s)
        {
            // Clears only the bits of s; disabling a sentence that is not enabled leaves the set
            // unchanged.
            EnabledStrings &= ~s;
        }

        /// <summary>
        /// Port and baud are not checked here, so an empty port or zero baud still marks the object
        /// initialized.
        /// </summary>
        public void Init(string port, uint BPS, DataBitsOptions databits, ParityOptions parity, StopBitsOptions stopbits, FlowCtrlOptions flowcontrol)
        {
            Port = port;
            Baud = BPS;
            DataBits = databits;
            Parity = parity;
            StopBits = stopbits;
            FlowControl = flowcontrol;
            Initialized = true;
        }
    }
}

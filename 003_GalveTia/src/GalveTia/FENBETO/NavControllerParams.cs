using System.Collections.Generic;
using GalveTia.Sonar.Interfaces;

namespace GalveTia.FENBETO
{
    /// <summary>
    /// Container for parameters used to initialize an Attitude nav device (including PanTilt + ROS)
    /// </summary>
    public class NavControllerParams
    {
        /// <summary>
        /// Holds the serial settings given to Init; until Init runs they keep the constructor
        /// defaults and Initialized stays false.
        /// </summary>
        public string Port { get; private set;}
        public uint Baud { get; private set; }
        public DataBitsOptions DataBits { get; private set; }
        public ParityOptions Parity { get; private set; }
        public StopBitsOptions StopBits { get; private set; }
        public FlowCtrlOptions FlowControl { get; private set; }
        public NMEAString EnabledStrings { get; private set; }
        public bool Initialized { get; private set; }

        /// <summary>
        /// Maps each message type to a fixed number from 1 to 10; callers see it only through the
        /// read-only Dictionary wrapper.
        /// </summary>
        private Dictionary<NMEAString, int> dict;
        public ReadOnlyDictionary<NMEAString, int> Dictionary { get; private set; }
        public NavControllerParams()
        {
            Port = "";
            Baud = 0;
            DataBits = DataBitsOptions.e8;
            Parity = ParityOptions.NONE;
            StopBits = StopBitsOptions.ONE;
            FlowControl = FlowCtrlOptions.NONE;
            EnabledStrings = NMEAString.None;
            Initialized = false;
            dict = new Dictionary<NMEAString, int>();
            // Dictionary.Add throws on a duplicate key, so each message type may appear only once
            // here.
            dict.Add(NMEAString.GHE, 1);
            dict.Add(NMEAString.GPS, 2);
            dict.Add(NMEAString.HDT, 3);
            dict.Add(NMEAString.MWV, 4);
            dict.Add(NMEAString.ROT, 5);
            dict.Add(NMEAString.VTG, 6);
            dict.Add(NMEAString.VTW, 7);
            dict.Add(NMEAString.ZDA, 8);
            dict.Add(NMEAString.AttSts, 9);
            dict.Add(NMEAString.Raw, 10);
            Dictionary = new ReadOnlyDictionary<NMEAString, int>(dict);
        }

        public void enableString(NMEAString s)
        {
            // EnabledStrings is a flag set: enabling a string that is already enabled leaves it
            // unchanged.
            EnabledStrings |= s;
        }
        public bool stringEnabled(NMEAString s)
        {
            // Passing a combined flag value returns true if any one of its bits is enabled, not
            // all of them.
            return ((EnabledStrings & s) != NMEAString.None);
        }
        public void disableString(NMEAString s)
        {
            EnabledStrings &= ~s;
        }

        /// <summary>
        /// Overwrites every serial setting at once and marks the parameters as initialized; it does
        /// not validate the port or baud values.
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

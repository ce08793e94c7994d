namespace GalveTia.Sonar.Interfaces
{

    /// <summary>
    /// Values match the NavControllerDefs PARITY_ constants, so casts between the two forms keep
    /// their meaning.
    /// </summary>
    public enum ParityOptions
    {
        PARITY_NONE = 0,
        PARITY_ODD = 1,
        PARITY_EVEN = 2
    }

    /// <summary>
    /// The underlying values equal the number of stop bits and match STOPBITS_1 and STOPBITS_2.
    /// </summary>
    public enum StopBitsOptions
    {
        STOP_1 = 1,
        STOP_2 = 2
    }

    /// <summary>
    /// Integer forms of the serial options. NMEA_ values here count 1 to 10, while the NMEAString
    /// flags use bit values, so never cast one to the other.
    /// </summary>
    /// <summary>
    /// Data bits of a serial port; the values are the counts (NavControllerDefs.DATABITS_*).
    /// </summary>
    public enum DataBitsOptions
    {
        DataBits5 = 5,
        DataBits6 = 6,
        DataBits7 = 7,
        DataBits8 = 8
    }

    /// <summary>
    /// Flow control of a serial port; the values are NavControllerDefs.FLOWCONTROL_*.
    /// </summary>
    public enum FlowCtrlOptions
    {
        FlowNone = 0,
        FlowXONXOFF = 1,
        FlowRTSCTS = 2
    }

    public static class NavControllerDefs
    {
        /// <summary>
        /// Each value equals the number of data bits.
        /// </summary>
        public const int DATABITS_5 = 5;
        public const int DATABITS_6 = 6;
        public const int DATABITS_7 = 7;
        public const int DATABITS_8 = 8;

        public const int PARITY_NONE = 0;
        public const int PARITY_ODD = 1;
        public const int PARITY_EVEN = 2;
        public const int STOPBITS_1 = 1;
        public const int STOPBITS_2 = 2;
        public const int FLOWCONTROL_NONE = 0;
        public const int FLOWCONTROL_X = 1;
        public const int FLOWCONTROL_HDW = 2;
        public const int NMEA_GGA = 1;
        public const int NMEA_RMC = 2;
        public const int NMEA_RMC_COG = 3;
        public const int NMEA_GLL = 4;
        public const int NMEA_ZDA = 5;
        public const int NMEA_HDG = 6;
        public const int NMEA_HDT = 7;
        public const int NMEA_DBS = 8;
        public const int NMEA_DBT = 9;
        public const int NMEA_HDM = 10;
    }
}

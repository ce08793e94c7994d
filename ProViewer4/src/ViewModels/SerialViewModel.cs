/*
 * Holds the serial line settings the user picks and offers the fixed choice lists the view binds
 * to. The defaults are 9600 baud, 8 data bits, no parity, 1 stop bit and no flow control. Each
 * setter stores its value and raises a change notice without checking it. stuffNavCtrlParams turns
 * the plain ints and strings into the option enums and hands them, with Port and Baud, to the
 * parameter object's Init. Values outside the lists fail only at that point.
 */
using GalveTia.Sonar.Interfaces;
using GalveTia.FENBETO;
using GalveTia.Wpf.Helpers;

namespace ProViewer4.ViewModels
{
    public class SerialViewModel : ObservableObject
    {
        #region Constructors

        public SerialViewModel()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each getter returns the same static array to every instance and caller, so changing an
        /// element changes that list everywhere.
        /// </summary>
        public uint[] BaudRateChoices { get { return availableBPS; } }
        public int[] DataBitsChoices { get { return availableDataBits; } }
        public int[]  StopBitsChoices { get { return availableStopBits; } }
        public string[] FlowControlChoices { get { return availableFlowControl; } }
        public string[] ParityChoices { get { return availableParity; } }

        public string Port
        {
            get { return portname; }
            set
            {
                // A notice is raised on every set, even when the value is unchanged; the other
                // setters behave the same way.
                portname = value;
                RaisePropertyChanged(() => Port);
            }
        }

        public uint Baud
        {
            get { return baud; }
            set
            {
                baud = value;
                RaisePropertyChanged(() => Baud);
            }
        }

        public int DataBits
        {
            get { return databits; }
            set
            {
                databits = value;
                RaisePropertyChanged(() => DataBits);
            }
        }

        public string Parity
        {
            get { return parity; }
            set
            {
                parity = value;
                RaisePropertyChanged(() => Parity);
            }
        }

        public int StopBits
        {
            get { return stop; }
            set
            {
                stop = value;
                RaisePropertyChanged(() => StopBits);
            }
        }

        public string FlowControl
        {
            get { return flow; }
            set
            {
                flow = value;
                RaisePropertyChanged(() => FlowControl);
            }
        }

        #endregion

        #region Class Methods

        /// <summary>
        /// Maps exactly 5 through 8. Any other count, such as 9 assigned directly to DataBits,
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private static DataBitsOptions ConvertIntToDataBitsOptions(int dataBits)
        {
            switch (dataBits)
            {
                case 5:
                    return DataBitsOptions.DataBits5;
                case 6:
                    return DataBitsOptions.DataBits6;
                case 7:
                    return DataBitsOptions.DataBits7;
                case 8:
                    return DataBitsOptions.DataBits8;
                default:
                    throw new System.ArgumentOutOfRangeException("dataBits", dataBits,
                                                                 "Could not convert dataBits integer");
            }
        }

        /// <summary>
        /// The comparisons are exact and case-sensitive, so "none" or null throws
        /// ArgumentOutOfRangeException. The accepted strings are the entries of availableParity.
        /// </summary>
        private static ParityOptions ConvertStringToParityOptions(string parity)
        {
            if (parity == "None")
            {
                return ParityOptions.PARITY_NONE;
            }
            if (parity == "Even")
            {
                return ParityOptions.PARITY_EVEN;
            }
            if (parity == "Odd")
            {
                return ParityOptions.PARITY_ODD;
            }

            throw new System.ArgumentOutOfRangeException("parity", parity,
                                                         "Could not convert parity string");
        }

        /// <summary>
        /// Only 1 and 2 are accepted, the same values as in availableStopBits.
        /// </summary>
        private static StopBitsOptions ConvertIntToStopBitsOptions(int stopBits)
        {
            switch (stopBits)
            {
                case 1:
                    return StopBitsOptions.STOP_1;
                case 2:
                    return StopBitsOptions.STOP_2;
                default:
                    throw new System.ArgumentOutOfRangeException("stopBits", stopBits,
                                                                 "Could not convert stopBits integer");
            }
        }

        /// <summary>
        /// "Hardware" maps to FlowRTSCTS and "Xon/Xoff" to FlowXONXOFF. Matching is exact, as in
        /// the parity conversion.
        /// </summary>
        private static FlowCtrlOptions ConvertStringToFlowControlOptions(string flowControl)
        {
            if (flowControl == "None")
            {
                return FlowCtrlOptions.FlowNone;
            }
            if (flowControl == "Hardware")
            {
                return FlowCtrlOptions.FlowRTSCTS;
            }
            if (flowControl == "Xon/Xoff")
            {
                return FlowCtrlOptions.FlowXONXOFF;
            }

            throw new System.ArgumentOutOfRangeException("flowControl", flowControl,
                                                         "Could not convert flowControl string");
        }

        /// <summary>
        /// All four conversions run before Init, so an unsupported setting throws before p is
        /// touched. Port is passed on unchecked and stays null until it is set. The method returns
        /// true on every path that does not throw.
        /// </summary>
        public bool stuffNavCtrlParams(ref NavControllerParams p)
        {
            DataBitsOptions db = ConvertIntToDataBitsOptions(DataBits);
            ParityOptions pr = ConvertStringToParityOptions(Parity);
            StopBitsOptions sb = ConvertIntToStopBitsOptions(StopBits);
            FlowCtrlOptions fo = ConvertStringToFlowControlOptions(FlowControl);

            p.Init(Port, Baud, db, pr, sb, fo);
            return true;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Apart from portname, which starts null, the defaults are entries of the choice lists, so
        /// a new instance converts without error.
        /// </summary>
        private string portname = null;
        private uint baud = 9600;
        private int databits = 8;
        private string parity = "None";
        private int stop = 1;
        private string flow = "None";

        private static readonly uint[] availableBPS = 
            {
                2400, 
                4800, 
                9600, 
                19200, 
                38400, 
                57600, 
                115200
            };

        private static readonly int[] availableDataBits = 
            {
                5, 
                6, 
                7, 
                8
            };

        private static readonly int[] availableStopBits = 
            {
                1, 
                2
            };

        private static readonly string[] availableFlowControl = 
            {
                "None", 
                "Hardware", 
                "Xon/Xoff"
            };

        private static readonly string[] availableParity = 
            {
                "None", 
                "Even", 
                "Odd"
            };

        #endregion
    }
}

/*
 * Holds one GPS input's serial port parameters and one flag for each NMEA sentence type. The copy
 * constructor builds an independent duplicate with its own SerialViewModel, so editing the copy
 * leaves the original untouched. These are plain auto-properties, so changing them raises no
 * change notice.
 */
using GalveTia.Wpf.Helpers;

namespace ProViewer4.ViewModels
{
    /// <summary>
    /// A GPS configuration: the serial port and the NMEA sentences to read from it. Stored in the
    /// settings as XML.
    /// </summary>
    public class GPSViewModel : ObservableObject
    {
        public GPSViewModel()
        {
            SerialPort = new SerialViewModel();
        }

        public GPSViewModel(GPSViewModel other)
        {
            // Reads other.SerialPort field by field, so a copy of an instance whose SerialPort is
            // null throws NullReferenceException.
            SerialPort = new SerialViewModel
            {
                Port = other.SerialPort.Port,
                Baud = other.SerialPort.Baud,
                DataBits = other.SerialPort.DataBits,
                Parity = other.SerialPort.Parity,
                StopBits = other.SerialPort.StopBits,
                FlowControl = other.SerialPort.FlowControl,
            };
            GGA_Enabled = other.GGA_Enabled;
            GLL_Enabled = other.GLL_Enabled;
            RMC_Enabled = other.RMC_Enabled;
            RMC_COG_Enabled = other.RMC_COG_Enabled;
            HDG_Enabled = other.HDG_Enabled;
            HDT_Enabled = other.HDT_Enabled;
            DBS_Enabled = other.DBS_Enabled;
            DBT_Enabled = other.DBT_Enabled;
            ZDA_Enabled = other.ZDA_Enabled;
            HDM_Enabled = other.HDM_Enabled;
        }

        public SerialViewModel SerialPort { get; set; }
        public bool GGA_Enabled { get; set; }
        public bool GLL_Enabled { get; set; }
        public bool RMC_Enabled { get; set; }
        public bool RMC_COG_Enabled { get; set; }
        public bool HDG_Enabled { get; set; }
        public bool HDT_Enabled { get; set; }
        public bool DBS_Enabled { get; set; }
        public bool DBT_Enabled { get; set; }
        public bool ZDA_Enabled { get; set; }
        public bool HDM_Enabled { get; set; }

        public override string ToString()
        {
            // Lists show a configuration by its port name. A null port gives null text.
            return SerialPort.Port;
        }
    }
}

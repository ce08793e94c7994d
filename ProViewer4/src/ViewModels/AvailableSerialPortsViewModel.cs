/*
 * Finds the serial ports that can actually be opened and exposes their names as a bindable list.
 * The constructor starts a BackgroundWorker whose DoWork handler probes each port off the calling
 * thread. The completion handler then passes the surviving names, in one action, to
 * ScheduleOnUiThread, which fills the existing collection and raises the notice for the
 * availability flag. Until then the list is empty.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Ports;
using GalveTia.Wpf.Helpers;

namespace ProViewer4.ViewModels
{
    public class AvailableSerialPortsViewModel : ObservableObject
    {
        #region Constructors

        public AvailableSerialPortsViewModel()
        {
            var enumPorts = new BackgroundWorker();

            enumPorts.RunWorkerCompleted += enumeratePorts_RunWorkerCompleted;
            enumPorts.DoWork += enumeratePorts_DoWork;
            enumPorts.RunWorkerAsync();
        }
        #endregion

        #region Properties

        public ObservableCollection<string> AvailableCOMPorts
        {
            get { return comPorts; }
            private set
            {
                comPorts = value;
                RaisePropertyChanged(() => AvailableCOMPorts);
            }
        }

        /// <summary>
        /// Stays false until the probe adds ports, and is raised again when it has.
        /// </summary>
        public bool IsAtLeastOneComPortAvailable
        {
            get { return AvailableCOMPorts.Count > 0; }
        }

        #endregion

        #region Class Methods

        private void enumeratePorts_DoWork(object sender, DoWorkEventArgs e)
        {
            var ports= SerialPort.GetPortNames();
            // Default string sorting goes character by character, so COM10 lands between COM1 and
            // COM2.
            Array.Sort(ports);
            var ret = new System.Collections.Generic.List<string>();
            foreach(var p in ports)
            {
                SerialPort port = new SerialPort(p);
                // A port counts only if Open succeeds; when it throws, continue skips the Add, and
                // the finally block still disposes the port.
                try
                {
                    port.Open();
                }
                catch (Exception)
                {
                    continue;
                }
                finally
                {
                    port.Dispose();
                }
                ret.Add(p);
            }
            e.Result  = ret;
        }

        private void enumeratePorts_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On error or cancellation nothing is added, so the list stays empty and no notice is
            // raised.
            if (e.Cancelled || e.Error != null)
            {
                return;
            }
            var availablePorts = e.Result as System.Collections.Generic.IEnumerable<string>;

            Action act = () =>
             {
             foreach(string s in availablePorts)
             {
                 // Items go into the existing collection through the field, not the setter, so
                 // bound views see changes on the same instance; the count-based flag needs its
                 // own notice below.
                 comPorts.Add(s);
             }
             RaisePropertyChanged(() => IsAtLeastOneComPortAvailable);
             };
            act.ScheduleOnUiThread ();
        }
        #endregion

        #region Fields

        private ObservableCollection<string> comPorts = new ObservableCollection<string>();
      
    
        #endregion
    }
}

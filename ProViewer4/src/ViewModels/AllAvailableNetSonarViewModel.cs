/*
 * Turns a discovery result into view models for binding. UpdateFrom builds one NetSonarViewModel
 * per SonarInfo, each with its heads, plus a list of display names in the same order, and then
 * selects the first sonar. SelectedNetSonar is worked out from the index rather than stored, so a
 * change of index raises change notices for both. Each NetSonarViewModel keeps its own selected
 * head.
 */
using System.Collections.Generic;
using System.Linq;
using FENBETO;
using GalveTia.Wpf.Helpers;

namespace ProViewer4.ViewModels
{
    /// <summary>
    /// The sonars that discovery found, the one chosen and its chosen head.
    /// </summary>
    public class AllAvailableNetSonarViewModel : ObservableObject
    {
        /// <summary>
        /// May hold any value, e.g. -1 from a list with nothing chosen. SelectedNetSonar returns
        /// null instead of throwing when the index is out of range.
        /// </summary>
        private int _indexOfSelectedNetSonar;

        /// <summary>
        /// Null until a discovery has been taken in.
        /// </summary>
        public List<string> NetSonarDisplayNames { get; private set; }

        public List<NetSonarViewModel> NetSonars { get; private set; }

        public int IndexOfSelectedNetSonar
        {
            get { return _indexOfSelectedNetSonar; }
            set
            {
                _indexOfSelectedNetSonar = value;
                RaisePropertyChanged(() => IndexOfSelectedNetSonar);
                RaisePropertyChanged(() => SelectedNetSonar);
            }
        }

        public NetSonarViewModel SelectedNetSonar
        {
            get
            {
                // With two sonars, indexes 0 and 1 give an entry, while -1, 2 or missing lists
                // give null.
                return NetSonars != null && _indexOfSelectedNetSonar >= 0 && _indexOfSelectedNetSonar < NetSonars.Count
                    ? NetSonars[_indexOfSelectedNetSonar] : null;
            }
        }

        public void UpdateFrom(List<SonarInfo> sonars)
        {
            // Replaces both lists wholesale, so earlier view models and their head choices are
            // dropped. An empty discovery gives empty lists, and then index 0 yields a null
            // SelectedNetSonar.
            NetSonars = sonars.Select(s => new NetSonarViewModel(s)).ToList();
            NetSonarDisplayNames = NetSonars.Select(s => s.DisplayName).ToList();
            IndexOfSelectedNetSonar = 0;
            RaisePropertyChanged(() => NetSonars);
            RaisePropertyChanged(() => NetSonarDisplayNames);
        }
    }

    public class NetSonarViewModel : ObservableObject
    {
        private NetHeadViewModel _selectedHead;

        public NetSonarViewModel(SonarInfo info)
        {
            IpAddress = info.IpAddress;
            DisplayName = string.Format("{0} {1} ({2})", info.SonarModelName, info.Name, info.IpAddress);
            // Index is the head's position in info.Heads, so head number i can be addressed even
            // when two heads share a name.
            Heads = info.Heads.Select((h, i) => new NetHeadViewModel { Index = i, Name = h.Name, Frequency = h.Frequency }).ToList();
            // Null when the sonar reports no heads.
            _selectedHead = Heads.FirstOrDefault();
        }

        public string IpAddress { get; private set; }
        public string DisplayName { get; private set; }
        public List<NetHeadViewModel> Heads { get; private set; }

        public NetHeadViewModel SelectedHead
        {
            get { return _selectedHead; }
            set
            {
                _selectedHead = value;
                RaisePropertyChanged(() => SelectedHead);
            }
        }
    }

    public class NetHeadViewModel
    {
        public int Index { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// kHz.
        /// </summary>
        public string Frequency { get; set; }

        public override string ToString()
        {
            // Frequency is text printed as given, e.g. Name "A" and Frequency "900" give "A (900
            // kHz)".
            return string.Format("{0} ({1} kHz)", Name, Frequency);
        }
    }
}

using GalveTia.Sonar.Interfaces;
using GalveTia.Wpf.Helpers;

namespace ProViewer4.ViewModels
{
    /// <summary>
    /// The network settings of the connected sonar, or the stand-in values when none is.
    /// </summary>
    public class NetworkSettingsViewModel : ObservableObject
    {
        private INetworkSettings _model;

        public INetworkSettings Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged(() => Model);
            }
        }
    }
}

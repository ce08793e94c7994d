using ProViewer4.Interfaces;
using ProViewer4.Models;

namespace ProViewer4.ViewModels
{
    /// <summary>
    /// The application as a whole, over the same MainModel as the ProViewerViewModel.
    /// </summary>
    public class ApplicationViewModel : IApplicationViewModel
    {
        private readonly MainModel _mainModel;

        public ApplicationViewModel(MainModel mainModel)
        {
            _mainModel = mainModel;
        }

        /// <summary>
        /// Reads the stored settings again, as after they were reset.
        /// </summary>
        public void LoadSettings()
        {
            Properties.Settings.Default.Reload();
        }
    }
}

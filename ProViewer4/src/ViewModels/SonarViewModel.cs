using System;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using GalveTia.Sonar.Model;
using GalveTia.Sonar.SdkWrapper;
using GalveTia.Sonar.ViewModel;
using GalveTia.Unit.Attributes;
using GalveTia.Wpf.Commands;
using Microsoft.Win32;
using ProViewer4.MessageBox;

namespace ProViewer4.ViewModels
{
    /// <summary>
    /// Adds memory of the last manual source level to the base view model, so turning auto source
    /// level off can restore it.
    /// </summary>
    [UnitContainer]
    public class SonarViewModel : GalveTia.Sonar.ViewModel.SonarViewModel
    {
        #region Data

        /// <summary>
        /// Last value set through SourceLevel. It stays null until the first manual set.
        /// </summary>
        private float? _ManualSourceLevel;

        #endregion
        #region Initialization

        public SonarViewModel(GalveTia.Sonar.Model.SonarModel sonarModel)
            : base(sonarModel)
        {
        }

        /// <summary>
        /// The as-cast leaves null when the model's sonar is not the SDK wrapper type.
        /// </summary>
        public ZALVENOR.Sonar SdkModel { get { return (ZALVENOR.Sonar)(_Model.Sonar as GalveTia.Sonar.SdkWrapper.SonarModel); } }
        public bool IsNetSonar { get { return _Model.IsSonarConnected; } }

        public bool SeebyteTrackingEnabled
        {
            get
            {
                // Reports false while no model is present.
                if (_Model == null)
                    return false;

                return _Model.Sonar.SupportsTargetTracking;
            }
        }

        #endregion
        #region Command Hooks

        /// <summary>
        /// The sonar uses new network settings only after a reboot. On any exception the bound
        /// NetworkSettings is reloaded from the sonar, so the screen does not keep values that were
        /// not applied.
        /// </summary>
        private void ApplyNetworkSettingsExecute()
        {
            try
            {
                _Model.Sonar.NetworkSettings = NetworkSettings;
                App.The.Interlocution.NotifyUser("You will need to reboot the sonar before these settings take effect.", null);
            }
            catch
            {
                App.The.Interlocution.NotifyUser("Network Settings Failed",null);
                NetworkSettings = _Model.Sonar.NetworkSettings;
            }
        }

        /// <summary>
        /// A new command is built on each get. It is enabled only while a sonar is connected.
        /// </summary>
        public ICommand ApplyNetworkSettings { get { return new RelayCommand(ApplyNetworkSettingsExecute, ApplyNetworkSettingsCanExecute); } }

        private bool ApplyNetworkSettingsCanExecute()
        {
            return _Model.IsSonarConnected;
        }

        public ICommand RevertFactorySettings
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (_Model == null)
                        return;

                    // Nothing is reverted unless the user answers Yes. The reboot notice is shown
                    // before the revert call runs.
                    if (MessageResult.Yes == App.The.Interlocution.AskYesOrNo("This action will revert all user settings on the sonar. Are you sure you wish to continue?", MessageResult.Yes))
                    {
                        App.The.Interlocution.NotifyUser("You will need to reboot the sonar before these settings take effect.", null);
                        _Model.Sonar.RevertFactorySettings();
                    }

                });
            }
        }

        #endregion

        #region Hooks

        public override float SourceLevel
        {
            get
            {
                return base.SourceLevel;
            }
            // Every manual set is remembered here. The auto setter writes base.SourceLevel
            // directly, bypassing this setter, so its restore never overwrites the remembered
            // value.
            set
            {
                // Save off the manual value.
                base.SourceLevel = value;
                _ManualSourceLevel = value;

                RaisePropertyChanged(() => SourceLevel);
            }
        }

        /// <summary>
        /// Turning auto on from off only passes the flag to the base. Every other set goes through
        /// the else branch, which always ends by writing the source level. That is the remembered
        /// manual value, and 1 while none has been set.
        /// </summary>
        public override bool IsAutoSourceLevelEnabled
        {
            get
            {
                return base.IsAutoSourceLevelEnabled;
            }
            set
            {
                if (value && !base.IsAutoSourceLevelEnabled)
                {
                    // We are enabling the auto source level.
                    // We need to store off the manual value so we can restore it when auto source level is turned off.
                    base.IsAutoSourceLevelEnabled = value;
                }
                else
                {
                    // We are disabling the auto source level function.
                    // We need to restore the source level so that it isn't left in an inbetween state possibly without the user knowing.

                    // Store the manual value off.
                    // Every set here picks up the remembered level, so setting false while already
                    // off, or true while already on, keeps the manual level.
                    Nullable<float> storedManualAutoSourceLevel = _ManualSourceLevel;

                    base.IsAutoSourceLevelEnabled = value;
                    RaisePropertyChanged(() => IsAutoSourceLevelEnabled);


                    // If there is a manual value, restore it, else default to 1
                    if (storedManualAutoSourceLevel.HasValue)
                        base.SourceLevel = _ManualSourceLevel.Value;
                    else
                        base.SourceLevel = 1;
                }
            }
        }

        public ICommand Dump
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (_Model == null) return;

                    App.The.Interlocution.NotifyUser("Please save this file and email it to support@sonar-support.example", null);

                    // GetTempPath ends with a directory separator, so parts can be appended
                    // directly. The result is the temp folder, then dump_, a generated date string
                    // and .txt.
                    string filename = Path.GetTempPath();
                    filename += "dump_";
                    filename += DateStringGenerator.generate(".txt");
                    // Once written, the file is opened with the shell's default handler for its
                    // extension.
                    _Model.Sonar.DumpToFile(filename);

                    // open file so that the user can email it
                    Process.Start(filename);
                });
            }
        }

        public ICommand ParseDump
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (_Model == null) return;

                    OpenFileDialog openFileDlg = new OpenFileDialog();
					openFileDlg.FileName = "Sonar Dump File";        // Default file name
					openFileDlg.DefaultExt = "*.*";              // Default file extension
					openFileDlg.Filter = "Sonar Dump Files (*.*)|*.*";   // Filter files by extension

                    string inputFile = "";
					// Show open file dialog box
					bool? result = openFileDlg.ShowDialog();

					// Process open file dialog box results
					if (result == true)
					{
						// Open document
						inputFile = openFileDlg.FileName;
					}

                    // Returns unless the chosen file exists, so a cancelled dialog parses nothing.
                    if (!File.Exists(inputFile))
                        return;

                    // Output goes to the temp folder under the input's base name; for example,
                    // run1.dmp becomes run1_parsed.txt.
                    string OutputFile = Path.GetTempPath() + Path.GetFileNameWithoutExtension(inputFile) + "_parsed.txt";

                    // ParseDumpFile is called by name through InternalSDKHelper, and the callback
                    // opens the parsed file.
                    InternalSDKHelper.ExecuteInternalMethod("ParseDumpFile", _Model, new object[] { inputFile, OutputFile }, () =>
                        {
                            Process.Start(OutputFile);
                        });
                });
            }
        }

        #endregion

    }
}

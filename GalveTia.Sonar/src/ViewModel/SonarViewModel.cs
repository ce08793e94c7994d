using System;
using System.Linq;
using GalveTia.Sonar.Interfaces;
using GalveTia.Sonar.Mock;
using GalveTia.Unit;
using GalveTia.Unit.Attributes;
using GalveTia.Wpf.Helpers;

using GalveTia.Sonar.Model;
using GalveTia.Sonar.Properties;

namespace GalveTia.Sonar.ViewModel
{
	[UnitContainer]
	public class SonarViewModel : ObservableObject, IPingImageViewModel, IDisposable
	{
		#region Fields

		protected Model.SonarModel _Model;
		private bool _IsConnected;
		private bool _disposed;

		private bool _shadowCopyIsHardwareTriggered;
		private Int32 _shadowCopyHardwareTriggerDelay;

		#endregion

		#region Constructor

		public SonarViewModel(Model.SonarModel Model)
		{
			_Model = Model;

			NetworkSettings = NetworkSettingsModel.NetworkSettings;

			// Sets a minimum start-to-stop distance of 3 on the shared head before any events are
			// wired up.
			_Model.Head.MinStartStopDistance = 3f;

			// Subscribe to Model
			_Model.SonarChanged += Model_SonarChanged;
			_Model.SonarConnected += Model_SonarConnected;
			_Model.SonarDisconnected += Model_SonarDisconnected;
		}

		#endregion

		#region Methods

		public virtual void InitInstance()
		{
			LoadSettings();
		}

		public virtual void ExitInstance()
		{
			SaveSettings();
		}

		private void Model_SonarDisconnected(object sender, EventArgs e)
		{
			// The controller is cleared and the network settings are reset to the saved
			// preferences before notifying. Bindings then read the fallback values rather than
			// those of the unit that was removed.
			SonarController = null;
			NetworkSettings = NetworkSettingsModel.NetworkSettings;
			RaisePropertyChanged(() => NetworkSettings);
			RaiseNetworkSettingsChanged();

			OnSonarDisconnected();
		}

		private void RaiseNetworkSettingsChanged()
		{
			RaisePropertyChanged(() => IpAddress);
			RaisePropertyChanged(() => IPMulticastAddress);
			RaisePropertyChanged(() => DHCPServerEnabled);
			RaisePropertyChanged(() => UseStaticIP);
			RaisePropertyChanged(() => SubnetMask);
			RaisePropertyChanged(() => Gateway);
		}

		private void UpdateAllSettings()
		{
			// SET SETTINGS
			RaisePropertyChanged(() => SonarController);
			RaisePropertyChanged(() => FirmwareRevision);
			RaisePropertyChanged(() => NetworkSettings);
			RaisePropertyChanged(() => SerialNumber);
			RaisePropertyChanged(() => HeadName);
			RaisePropertyChanged(() => SonarName);
			RaisePropertyChanged(() => SonarModelName);
			RaisePropertyChanged(() => HdSpace);
			RaisePropertyChanged(() => IsConnected);
			RaisePropertyChanged(() => IsFile);
			RaisePropertyChanged(() => MaximumRange);
			RaisePropertyChanged(() => MinimumRange);
			RaisePropertyChanged(() => SoundSpeed);
			RaisePropertyChanged(() => StopRange);
			RaisePropertyChanged(() => StartRange);
			RaisePropertyChanged(() => IsAutoSourceLevelEnabled);
			RaisePropertyChanged(() => SourceLevel);
			RaiseNetworkSettingsChanged();
			RaisePropertyChanged(() => Gain);
			RaisePropertyChanged(() => TVG);
			RaisePropertyChanged(() => IsInAltPingMode);
			RaisePropertyChanged(() => IsHardwareTriggered);
			RaisePropertyChanged(() => HardwareTriggerDelay);
			RaisePropertyChanged(() => SupportsHardwareTrigger);
			RaisePropertyChanged(() => SupportsPingModeSelection);
			RaisePropertyChanged(() => SupportsMulticast);
			RaisePropertyChanged(() => SupportsSourceLevel);
			RaisePropertyChanged(() => IsUsingTcp);
			RaisePropertyChanged(() => IsUsingUdpListen);
			RaisePropertyChanged(() => IsUsingUdpPoll);
		}

		private void Model_SonarConnected(object sender, EventArgs e)
		{
			// The sender is expected to be an ISonarController. Any other sender makes the as-cast
			// yield null, and the next line then throws.
			SonarController = sender as ISonarController;
			// A live unit brings its own network settings. File playback falls back to the saved
			// preferences, the same ones restored on disconnect.
			if (!SonarController.Sonar.IsFile)
				NetworkSettings = _Model.Sonar.NetworkSettings;
			else
				NetworkSettings = NetworkSettingsModel.NetworkSettings;
			

			OnSonarConnected();
		}

		private void Model_SonarChanged(object sender, SonarEventArgs e)
		{
			OnUpdateSonar(e.ColorMapper, e.Sonar);
		}

		protected virtual void OnSonarConnected()
		{
			_IsConnected = true;

			// Connecting re-raises every bound property, because the unit, head and network source
			// may all have changed.
			UpdateAllSettings();
		}

		protected virtual void OnSonarDisconnected()
		{
			_IsConnected = false;

			// SET SETTINGS
			RaisePropertyChanged(() => SonarController);
			RaisePropertyChanged(() => IsConnected);
		}

		protected virtual void OnUpdateSonar(IColorMapper ColorMapper, ISonar Sonar)
		{
			// SET SETTINGS
			UpdateAllSettings();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the current active center frequency
		/// </summary>
		[UnitFactory("HeadFrequency")]
		public Unit.Unit CenterFreq
		{
			get { return UnitExtensions.assignPropertyUnit(this, (Checked<double>)(double)_Model.Head.CenterFreq, () => CenterFreq); }
		}

		/// <summary>
		/// Gets the current active head ID
		/// </summary>
		public Int32 HeadID
		{
			get { return _Model.Head.HeadID; }
		}

		/// <summary>
		/// Gets the current active heading offset
		/// </summary>
		[UnitFactory("Angle")]
		public Unit.Unit HeadingOffset
		{
			get { return UnitExtensions.assignFloatPropertyUnit(this, (Checked<float>)_Model.Head.HeadingOffset, () => HeadingOffset); }
		}

		public String HeadName
		{
			get { return _Model.Head.HeadName; }
			set { _Model.Head.HeadName = value; RaisePropertyChanged(() => HeadName); }
		}

		[UnitFactory("Distance")]
		public Unit.Unit MaximumRange
		{
			get { return UnitExtensions.assignFloatPropertyUnit(this, (Checked<float>)_Model.Head.MaximumRange, () => MaximumRange); }
		}

		[UnitFactory("Distance")]
		public Unit.Unit MinimumRange
		{
			get { return UnitExtensions.assignFloatPropertyUnit(this, (Checked<float>)_Model.Head.MinimumRange, () => MinimumRange); }
		}

		[UnitFactory("Speed")]
		public Unit.Unit SoundSpeed
		{
			get { return UnitExtensions.assignPropertyUnit(this, (Checked<double>)(double)_Model.Head.SoundSpeed, () => SoundSpeed); }
			// The speed goes through float and is truncated to whole units when stored, so any
			// fraction set by the user is lost.
			set { _Model.Head.SoundSpeed = (Int32)(float)value; RaisePropertyChanged(() => SoundSpeed); }
		}

		public UInt16 RangeDataThreshold
		{
			get { return _Model.RangeDataThreshold; }
			set { _Model.RangeDataThreshold = value; RaisePropertyChanged(() => RangeDataThreshold); }
		}

		[UnitFactory("Distance")]
		public Unit.Unit MinStartStopDistance
		{
			get { return UnitExtensions.assignFloatPropertyUnit(this, (Checked<float>)_Model.Head.MinStartStopDistance, () => MinStartStopDistance); }
			set { _Model.Head.MinStartStopDistance = (float)value; RaisePropertyChanged(() => MinStartStopDistance); }
		}

		[UnitFactory("Distance")]
		public Unit.Unit StartRange
		{
			get { return UnitExtensions.assignFloatPropertyUnit(this, (Checked<float>)_Model.Head.StartRange, () => StartRange); }
			set
			{
				// A start value within 0.5 of the current stop range, or past it, is dropped
				// silently with no change notification, so the view keeps showing the old value.
				// Example: with stop at 10, a start of 9.6 is ignored and 9.5 is accepted. The
				// comparison uses the Internal value of the unit, so it does not depend on the
				// display unit.
				if (value.Internal > _Model.Head.StopRange - 0.5f)
					return;

				_Model.Head.StartRange = (float)value;
				RaisePropertyChanged(() => StartRange);
			}
		}

		[UnitFactory("Distance")]
		public Unit.Unit StopRange
		{
			get { return UnitExtensions.assignFloatPropertyUnit(this, (Checked<float>)_Model.Head.StopRange, () => StopRange); }
			set
			{
				// Mirror of the start rule: a stop value less than start + 0.5 is dropped
				// silently. Example: with start at 2, a stop of 2.4 is ignored and 2.5 is
				// accepted.
				if (value.Internal < _Model.Head.StartRange + 0.5f)
					return;

				_Model.Head.StopRange = (float)value;
				RaisePropertyChanged(() => StopRange);
			}
		}

		[UnitFactory("Frequency")]
		public Unit.Unit PingRate
		{
			// The head stores a ping interval in milliseconds and the rate is shown as its
			// reciprocal. Example: an interval of 250 gives 1000 / 250 = 4 pings per second.
			get { return UnitExtensions.assignPropertyUnit(this, (Checked<double>)(1000d / _Model.Head.PingInterval), () => PingRate); }
			set
			{
				// The cast to int truncates the interval. Example: 3 per second gives 333 ms,
				// which reads back as about 3.003. A rate of zero divides to infinity before the
				// cast, so callers must keep the rate above zero.
				_Model.Head.PingInterval = (int)(1000d / (double)value);
				RaisePropertyChanged(() => PingRate);
			}
		}

		public String FirmwareRevision
		{
			get { return _Model.Sonar.FirmwareRevision; }
		}

		public Boolean IsConnected
		{
			get { return _IsConnected; }
		}

		public Boolean IsFile
		{
			get { return _Model.Sonar.IsFile; }
		}

		public String SerialNumber
		{
			get { return _Model.Sonar.SerialNumber; }
		}

		public String SonarName
		{
			get { return _Model.Sonar.SonarName; }
			set { _Model.Sonar.SonarName = value; RaisePropertyChanged(() => SonarName); }
		}

		public String SonarModelName
		{
			get { return _Model.Sonar.SonarModelName; }
		}

		[UnitFactory("Temperature")]
		public Unit.Unit Temperature
		{
			get
			{
				Checked<Single> temp = _Model.Sonar.GetTemperature();
				// Readings below -273, which is under absolute zero, are replaced by an unset
				// Checked value so that impossible temperatures do not reach the view.
				if (temp.IsValid && (Single)temp < -273)
					temp = new Checked<float>();
				return UnitExtensions.assignFloatPropertyUnit(this, temp, () => Temperature);
			}
		}

		public String HdSpace
		{
			// A constant string is returned, not a measured disk space.
			get { return "100 Mb"; }
		}

		public IHead Head
		{
			get { return _Model.Head; }
		}

		public ISonarController SonarController { get; private set; }

		#endregion

		#region IDisposable

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(Boolean disposing)
		{
			// A second Dispose does nothing. The model event subscriptions are removed.
			if (_disposed)
				return;

			_disposed = true;
			_Model.SonarChanged -= Model_SonarChanged;
			_Model.SonarConnected -= Model_SonarConnected;
			_Model.SonarDisconnected -= Model_SonarDisconnected;
		}

		#endregion

		// Save Vm settings here
		public virtual void SaveSettings()
		{
		}

		// Load Vm settings here
		public virtual void LoadSettings()
		{
			// The transport flags are loaded one after another through their setters, and each
			// setter notifies all three. The final state depends on how the model resolves the
			// three flags.
			IsUsingTcp = Settings.Default.IsUsingTcp;
			IsUsingUdpListen = Settings.Default.IsUsingUdpListen;
			IsUsingUdpPoll = Settings.Default.IsUsingUdpPolling;
			IsDelayingLivePings = Settings.Default.IsDelayingLivePings;
			RefreshRate = Settings.Default.RefreshRate;
		}

		public INetworkSettings NetworkSettings { get; set; }

		public String IpAddress
		{
			get { return NetworkSettings.IPv4Address; }
			set { NetworkSettings.IPv4Address = value; RaisePropertyChanged(() => IpAddress); }
		}

		public Boolean DHCPServerEnabled
		{
			get { return NetworkSettings.DHCPServerEnabled; }
			set { NetworkSettings.DHCPServerEnabled = value; RaisePropertyChanged(() => DHCPServerEnabled); }
		}

		public Boolean UseStaticIP
		{
			get { return NetworkSettings.AddressMode == AddressMode.Static; }
			// Turning static off selects DHCP, so static and DHCP are the only two modes this flag
			// can produce.
			set { NetworkSettings.AddressMode = value ? AddressMode.Static : AddressMode.DHCP; RaisePropertyChanged(() => UseStaticIP); }
		}

		public String IPMulticastAddress
		{
			get { return NetworkSettings.IPv4MulticastAddress; }
			set { NetworkSettings.IPv4MulticastAddress = value; RaisePropertyChanged(() => IPMulticastAddress); }
		}

		

		/// <summary>
		/// The three transport flags behave as a radio group: setting one also notifies the other
		/// two, so the model's exclusive state reaches every button.
		/// </summary>
		private void NetworkRadioButtonChanged()
		{
			RaisePropertyChanged(() => IsUsingTcp);
			RaisePropertyChanged(() => IsUsingUdpListen);
			RaisePropertyChanged(() => IsUsingUdpPoll);
		}

		public Boolean IsUsingTcp
		{
			get { return _Model.IsUsingTcp; }
			set { _Model.IsUsingTcp = value; NetworkRadioButtonChanged(); }
		}

		public Boolean IsUsingUdpListen
		{
			get { return _Model.IsUsingUdpListen; }
			set { _Model.IsUsingUdpListen = value; NetworkRadioButtonChanged(); }
		}

		public Boolean IsUsingUdpPoll
		{
			get { return _Model.IsUsingUdpPoll; }
			set { _Model.IsUsingUdpPoll = value; NetworkRadioButtonChanged(); }
		}

		public String SubnetMask
		{
			get { return NetworkSettings.SubnetMask; }
			set { NetworkSettings.SubnetMask = value; RaisePropertyChanged(() => SubnetMask); }
		}

		public String Gateway
		{
			get { return NetworkSettings.Gateway; }
			set { NetworkSettings.Gateway = value; RaisePropertyChanged(() => Gateway); }
		}

		public Boolean SupportsMulticast
		{
			get { return _Model.Sonar.SupportsMulticast; }
		}

		/// <summary>
		/// Gets the value of the source level. Range: 0 to 1  **LOD**
		/// If the sonar is not a '.son' file but no sonars are connected, this value will be written to the sonar once it is connected. 
		/// (Note: until the sonar is connected, the value of this property will not reflect the actual status of the value on the unconnected sonar UNLESS the sonar settings were saved with the workspace previously.
		/// In this case the unconnected sonar temporarily adopts the SourceLevel value from the saved workspace when the workspace is loaded.)
		/// </summary>
		public virtual Single SourceLevel
		{
			get { return _Model.Sonar.SourceLevel; }
			// No change notification is raised here. The view only sees a new source level on the
			// next full refresh.
			set { _Model.Sonar.SourceLevel = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the sonar has adjustable output acoustic power  **LOD**
		/// </summary>
		public Boolean SupportsSourceLevel
		{
			get { return _Model.Sonar.SupportsSourceLevelControl; }
		}

		/// <summary>
		/// Gets or set a value indicating whether to let the sonar automatically determines the correct 
		/// range ping power to minimize multi-path returns. Some gain is still required to get sufficient
		/// target strength, however.   **LOD**
		/// </summary>
		public virtual Boolean IsAutoSourceLevelEnabled
		{
			get { return _Model.Sonar.IsAutoSourceLevelEnabled; }
			set 
			{
				System.Console.WriteLine("Sonar.IsAutoSourceLevelEnabled: {0}", value);
				_Model.Sonar.IsAutoSourceLevelEnabled = value; 
				RaisePropertyChanged(() => IsAutoSourceLevelEnabled); 
			} 
		} 

		/// <summary>
		/// Gets or sets a value (dB) to scale the dynamic range of recorded value to display value (range 0 ~ 64) *LOD*
		/// </summary>
		public Single Gain
		{
			get { return _Model.Head.GainAdjustment; }
			set { _Model.Head.GainAdjustment = value; RaisePropertyChanged(() => Gain); }
		}

		/// <summary>
		/// Gets or sets a value to specify the slope for time varied gain (range 0 ~ 48) *LOD*
		/// </summary>
		public Single TVG
		{
			get { return _Model.Head.TVGSlope; }
			set { _Model.Head.TVGSlope = value; RaisePropertyChanged(() => TVG); }
		}

		/// <summary>
		/// Gets a value indicating whether the sonar has a user selectable and changeable high frequency (HF) and a low frequency (LF) 
		/// ping mode between which the user can chose.
		/// </summary>
		public Boolean SupportsPingModeSelection
		{
			get { return _Model.Head.SupportsAlternatePingMode; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the sonar is in the alternate third party sonar ping mode
		/// </summary>
		public Boolean IsInAltPingMode
		{
			get { return _Model.Head.AlternatePingModeEnabled; }
			// No change notification is raised here either. The new mode appears only on the next
			// full refresh.
			set { _Model.Head.AlternatePingModeEnabled = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the sonar can be configured to ping only when pinged by an external device.   **LOD**
		/// </summary>
		public Boolean SupportsHardwareTrigger 
		{ 
			get { return _Model.Sonar.SupportsExternalHardwareTrigger; } 
		}

		/// <summary>
		/// Gets or sets a value indicating if the sonar is configured to ping only when pinged by an external device.   **LOD**
		/// </summary>
		public Boolean IsHardwareTriggered
		{
			// The trigger state and delay are shadow copies kept in this view model, not read back
			// from the sonar. They can therefore differ from the unit after a reconnect, and
			// UpdateAllSettings only re-raises these cached values.
			get { return _shadowCopyIsHardwareTriggered; }
			set
			{
				// Enabling sends the delay that is already cached, so a delay set earlier is the
				// one used when the trigger is switched on.
				if (value)
					_Model.Sonar.EnableExternalHardwareTrigger(_shadowCopyHardwareTriggerDelay);
				else
					_Model.Sonar.DisableExternalHardwareTrigger();

				_shadowCopyIsHardwareTriggered = value;
				RaisePropertyChanged(() => IsHardwareTriggered);
			}
		}

		/// <summary>
		/// Gets or sets a value for the delay, in ms, between when the sonar unit is pinged by an external device and when it actually pings as a result of this trigger   **LOD**
		/// </summary>
		public Int32 HardwareTriggerDelay
		{
			get { return _shadowCopyHardwareTriggerDelay; }
			set
			{
				_shadowCopyHardwareTriggerDelay = value;
				// While the trigger is on, a new delay only reaches the sonar by enabling the
				// trigger again with that value. While it is off, the delay is only stored until
				// the next enable.
				if (_shadowCopyIsHardwareTriggered)
					_Model.Sonar.EnableExternalHardwareTrigger(_shadowCopyHardwareTriggerDelay);

				RaisePropertyChanged(() => HardwareTriggerDelay);
			}
		}

		/// <summary>
		/// Set a value to true to enable displaying live pings with minimal latency, but risking potential lock-up if 
		/// there are too many pings (1000+ MB data). Set it to false to allow potential latancy in favor of protecting 
		/// the program from potential lock-up.
		/// </summary>
		public Boolean IsDelayingLivePings
		{
			get { return _Model.IsDelayingLivePings; }
			set { _Model.IsDelayingLivePings = value; }
		}

		/// <summary>
		/// Set the refresh rate of the display
		/// </summary>
		public Double RefreshRate
		{
			get { return _Model.RefreshRate; }
			set 
			{ 
				_Model.RefreshRate = value;
			}
		}
	}
}

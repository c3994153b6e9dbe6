using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Text;
using System.Windows.Input;
using Gallavia.Common;
using Gallavia.NetworkScanner;
using ProFit.Application.FittingViews.AutoRealEar.Gallavia;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf;

/// <summary>
/// View model for the Auto RealEar tab in the user preferences.
/// </summary>
public class AutoRealEarTabViewModel : TabViewModelBase, IDataErrorInfo
{
	#region Member Data

	#region Private Data

	private bool _scanNetworkForVerifits;
	private string _ipAddressFrom;
	private string _ipAddressTo;
	private readonly object _lockScan = new();
	private Verifit _selectedVerifit;
	private DelegateCommand _scanNetworkCommand;
	private DelegateCommand _stopScanNetworkCommand;
	private DelegateCommand _editDeviceNameCommand;
	private DelegateCommand _deleteDeviceNameCommand;
	private INetworkScanner _networkScanner;
	private readonly IBeginInvoke _beginInvoke;
	private readonly AutoRealEarTabUserPreferencesFacade _autoRealEarTabFacade;

	#endregion

	#region Public Data

	public ObservableCollection<Verifit> Verifits { get; } = new();

	#endregion

	#endregion

	#region Construction

	/// <summary>
	/// Constructor for Auto Real Ear tab of the User Preferences
	/// </summary>
	public AutoRealEarTabViewModel(UserPreferencesViewModel parent)
		: base(parent)
	{
		_autoRealEarTabFacade = new AutoRealEarTabUserPreferencesFacade();
		_beginInvoke = AppController.Instance.BeginInvoke;

		Initialize();

		// If network scanning was enabled when the Preference Dialog was opened scan the network now
		if (ScanNetworkForVerifits && IsValidIPAddressRange(IPAddressFrom, IPAddressTo))
		{
			ScanNetworkCommand.Execute(null);
		}
	}

	#endregion

	#region Public Overrides

	/// <inheritdoc />
	public override string DisplayName => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1728268);

	#region Private Methods

	/// <inheritdoc />
	public void Initialize()
	{
		// retrieve the current saved values
		ScanNetworkForVerifits = _autoRealEarTabFacade.ScanNetworkForVerifits;
		IPAddressFrom = _autoRealEarTabFacade.IPAddressFrom;
		IPAddressTo = _autoRealEarTabFacade.IPAddressTo;
	}

	/// <inheritdoc />
	public override bool ApplyChanges()
	{
		if (!CheckEntries())
		{
			return false;
		}

		// save changes
		if (_autoRealEarTabFacade.ScanNetworkForVerifits != ScanNetworkForVerifits)
		{
			_autoRealEarTabFacade.ScanNetworkForVerifits = ScanNetworkForVerifits;
		}

		if (_autoRealEarTabFacade.IPAddressFrom != IPAddressFrom)
		{
			_autoRealEarTabFacade.IPAddressFrom = IPAddressFrom;
		}

		if (_autoRealEarTabFacade.IPAddressTo != IPAddressTo)
		{
			_autoRealEarTabFacade.IPAddressTo = IPAddressTo;
		}

		UserPreferencesManagerProxy.Manager.CommitPendingUpdates(false);
		return true;
	}

	/// <inheritdoc />
	public override void OnClosed()
	{
		if (IsScanning)
		{
			StopScanNetworkCommand.Execute(null);
		}
	}

	/// <summary>
	/// Validation applies only while scanning is enabled; a disabled scan lets any text be saved.
	/// The checks run in order and stop at the first failure, so only one message box appears.
	/// </summary>
	private bool CheckEntries()
	{
		if (!ScanNetworkForVerifits)
		{
			return true;
		}

		if (!IsValidIPAddress(IPAddressFrom))
		{
			_ = SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1723363),
				UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1728268),
				MessageBoxButtons.OK,
				CustomMessageBoxIcon.Error);
			return false;
		}

		if (!IsValidIPAddress(IPAddressTo))
		{
			_ = SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1723363),
				UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1728268),
				MessageBoxButtons.OK,
				CustomMessageBoxIcon.Error);
			return false;
		}

		if (!IsValidIPAddressRange(IPAddressFrom, IPAddressTo))
		{
			_ = SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1725500),
				UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1728268),
				MessageBoxButtons.OK,
				CustomMessageBoxIcon.Error);
			return false;
		}

		return true;
	}

	/// <inheritdoc />
	public override void RestoreToDefaults()
	{
		try
		{
			_restoringToDefaults = true;
			// The flag is set around Initialize and cleared in finally, so it cannot stay set if
			// Initialize throws.
			Initialize();
		}
		finally
		{
			_restoringToDefaults = false;
		}
	}

	#endregion

	#region Public Properties

	/// <inheritdoc />
	public override UserPreferenceTab UserPreferenceType => UserPreferenceTab.AutoRealEar;

	/// <summary>
	/// Gets the informational text
	/// </summary>
	public string InformationText
	{
		get
		{
			var sb = new StringBuilder();
			sb.Append(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1727473));
			sb.Append(Environment.NewLine);
			sb.Append(Environment.NewLine);

			// 'If necessary, enter a valid IP address range for your network. Scanning will find Verifit instruments registered on your LAN.'
			sb.Append(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1728768));
			sb.Append(Environment.NewLine);
			sb.Append(Environment.NewLine);
			// 'Make sure the Verifit instrument is turned on and is connected to the LAN before scanning.'					
			sb.Append(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1728138));
			return sb.ToString();
		}
	}

	/// <summary>
	/// Gets or sets the value to enable or disable scanning Network for Verifit instruments.
	/// </summary>
	public bool ScanNetworkForVerifits
	{
		get => _scanNetworkForVerifits;
		set
		{
			_ = SetProperty(ref _scanNetworkForVerifits, value, nameof(ScanNetworkForVerifits));
			// The address fields' validation result depends on this flag, so both are re-notified
			// to refresh their error display.
			OnPropertyChanged(nameof(IPAddressFrom));
			OnPropertyChanged(nameof(IPAddressTo));
			_scanNetworkCommand?.FireCanExecuteChanged();
			IsDirty = true;
		}
	}

	/// <summary>
	/// Gets or sets the first IP Address in the network address range.
	/// </summary>
	public string IPAddressFrom
	{
		get => _ipAddressFrom;
		set
		{
			_ = SetProperty(ref _ipAddressFrom, value, nameof(IPAddressFrom));
			OnPropertyChanged(nameof(UseGhostTextFrom));
			// The range check involves both fields, so changing one re-notifies the other to
			// refresh its validation error.
			OnPropertyChanged(nameof(IPAddressTo));
			_scanNetworkCommand?.FireCanExecuteChanged();
			IsDirty = true;
		}
	}

	/// <summary>
	/// Gets a value indicating whether to use gost text for Ip Address From field.
	/// </summary>
	public bool UseGhostTextFrom => string.IsNullOrEmpty(IPAddressFrom);

	/// <summary>
	/// Gets or sets the second IP Address in the network address range.
	/// </summary>
	public string IPAddressTo
	{
		get => _ipAddressTo;
		set
		{
			_ = SetProperty(ref _ipAddressTo, value, nameof(IPAddressTo));
			OnPropertyChanged(nameof(UseGhostTextTo));
			OnPropertyChanged(nameof(IPAddressFrom));
			_scanNetworkCommand?.FireCanExecuteChanged();
			IsDirty = true;
		}
	}

	/// <summary>
	/// Gets a value indicating whether to use gost text for Ip Address To field.
	/// </summary>
	public bool UseGhostTextTo => string.IsNullOrEmpty(IPAddressTo);

	/// <summary>
	/// Gets or sets the verifit selected in the list.
	/// </summary>
	public Verifit SelectedVerifit
	{
		get => _selectedVerifit;
		set
		{
			_ = SetProperty(ref _selectedVerifit, value, nameof(SelectedVerifit));
			// These fields are null until their command properties are first read; this setter
			// assumes the view has bound them before a selection is made.
			_editDeviceNameCommand.FireCanExecuteChanged();
			_deleteDeviceNameCommand.FireCanExecuteChanged();
		}
	}

	#endregion

	#endregion

	#region Properties - Settings

	/// <summary>
	/// Gets a value indicating whether scanning for Verifit instruments is active
	/// </summary>
	public bool IsScanning
	{
		get
		{
			lock (_lockScan)
			{
				return _networkScanner != null;
			}
		}
	}

	/// <summary>
	/// Scan network command
	/// </summary>
	public ICommand ScanNetworkCommand => _scanNetworkCommand ??= new DelegateCommand(ExecuteScanNetwork, CanExecuteScanNetwork);
	private bool CanExecuteScanNetwork(object o) => !IsScanning && IsValidIPAddress(IPAddressFrom) && IsValidIPAddress(IPAddressTo) && IsValidIPAddressRange(IPAddressFrom, IPAddressTo);
	/// <summary>
	/// Verifits is cleared and the scanner created under the lock, so a second call made before
	/// onDone cannot start an overlapping scan or discard results mid-scan.
	/// </summary>
	private void ExecuteScanNetwork(object o)
	{
		lock (_lockScan)
		{
			if (_networkScanner == null)
			{
				Verifits.Clear();
				var ipAddressRangeStartIp = IPAddress.Parse(IPAddressFrom);
				var ipAddressRangeEndIp = IPAddress.Parse(IPAddressTo);
				_networkScanner = new NetworkScanner();
				_networkScanner.onFoundServer += NetworkScanner_onFoundServer;
				_networkScanner.onDone += NetworkScanner_onDone;
				OnPropertyChanged(nameof(IsScanning));
				_scanNetworkCommand?.FireCanExecuteChanged();
				_stopScanNetworkCommand?.FireCanExecuteChanged();
				// The command and property notifications go out before the scan starts, so the
				// Scan button is already disabled and Stop already enabled when the first
				// onFoundServer or onDone callback arrives.
				_networkScanner.onStart(ipAddressRangeStartIp, ipAddressRangeEndIp, "clfs");
			}
		}
	}


	/// <summary>
	/// Event triggered when we find a Verifit instrument
	/// </summary>
	private void NetworkScanner_onFoundServer(object sender, IEquipment equipment)
	{
		// Scanner callbacks can run on another thread, but Verifits is bound to the UI, so items
		// are built and added through the dispatcher.
		_beginInvoke.InvokeNow(() =>
		{
			var verifit = new Verifit
			{
				Model = equipment.model.label,
				SerialNumber = equipment.serial,
				IPAddress = equipment.ipaddress.ToString(),
				IPPort = equipment.service.port.ToString(CultureInfo.InvariantCulture),
				Enabled = equipment.service.enabled ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1723213) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1727150)
			};

			// Stored names are keyed by Id, the Model and SerialNumber joined with a colon, so a
			// device keeps its name even if its IP address changes.
			var deviceName = VerifitDeviceNames.Instance[verifit.Id];
			if (deviceName != null)
			{
				verifit.DeviceName = deviceName.Name;
			}

			Verifits.Add(verifit);
		});
	}

	/// <summary>
	/// Event triggered when scanning for Verifit instruments is complete
	/// </summary>
	private void NetworkScanner_onDone(object sender, EventArgs e)
	{
		// This is the only place _networkScanner returns to null. IsScanning stays true until the
		// scanner reports done, even after Stop was pressed.
		lock (_lockScan)
		{
			if (_networkScanner != null)
			{
				// Only onDone is detached here; the onFoundServer handler remains attached to the
				// scanner being released.
				_networkScanner.onDone -= NetworkScanner_onDone;
				_networkScanner = null;
				OnPropertyChanged(nameof(IsScanning));
				_scanNetworkCommand?.FireCanExecuteChanged();
				_stopScanNetworkCommand?.FireCanExecuteChanged();
			}
		}
	}

	/// <summary>
	/// Stop scanning network command
	/// </summary>
	public ICommand StopScanNetworkCommand => _stopScanNetworkCommand ??= new DelegateCommand(ExecuteStopScanNetwork, CanExecuteStopScanNetwork);
	private bool CanExecuteStopScanNetwork(object o) => IsScanning;
	private void ExecuteStopScanNetwork(object o)
	{
		lock (_lockScan)
		{
			// This only asks the scanner to cancel. The state is reset later, when onDone fires.
			_networkScanner?.cancelScan();
		}
	}

	/// <summary>
	/// Edit device name command.
	/// </summary>
	public ICommand EditDeviceNameCommand => _editDeviceNameCommand ??= new DelegateCommand(ExecuteEditDeviceName, CanExecuteEditDeviceName);

	private bool CanExecuteEditDeviceName(object o) => SelectedVerifit != null;
	/// <summary>
	/// Runs only with a selection (CanExecuteEditDeviceName). The dialog is modal, so
	/// SelectedVerifit is read again once it closes.
	/// </summary>
	private void ExecuteEditDeviceName(object o)
	{
		var dialog = new WPFDialog()
		{
			Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1728797)
		};

		var viewModel = new EditDeviceNameViewModel()
		{
			SerialNumber = SelectedVerifit.SerialNumber,
			DeviceName = SelectedVerifit.DeviceName
		};

		viewModel.CloseCommandExecuted += (s, e) => dialog.PerformClose();

		var view = new EditDeviceNameView
		{
			DataContext = viewModel
		};

		dialog.Content = view;
		_ = dialog.ShowDialog();

		// The result is applied even if the dialog was dismissed; an empty name removes the stored
		// entry instead of saving an empty one.
		SelectedVerifit.DeviceName = viewModel.DeviceName;

		if (string.IsNullOrEmpty(viewModel.DeviceName))
		{
			VerifitDeviceNames.Instance.DeleteDeviceName(SelectedVerifit.Id);
		}
		else
		{
			VerifitDeviceNames.Instance.AddOrUpdateDeviceName(new DeviceName(SelectedVerifit.Id, SelectedVerifit.DeviceName));
		}

		VerifitDeviceNames.Instance.Save();

		// Delete depends on DeviceName being non-empty, so its enabled state must be re-evaluated
		// after every edit.
		_deleteDeviceNameCommand.FireCanExecuteChanged();
	}

	/// <summary>
	/// Delete device name command.
	/// </summary>
	public ICommand DeleteDeviceNameCommand => _deleteDeviceNameCommand ??= new DelegateCommand(ExecuteDeleteDeviceName, CanExecuteDeleteDeviceName);

    private bool CanExecuteDeleteDeviceName(object o) => SelectedVerifit != null && !string.IsNullOrEmpty(SelectedVerifit.DeviceName);
	
	private void ExecuteDeleteDeviceName(object o)
	{
        if (SimpleCustomWpfMessageBox.Show(
            string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1723974), SelectedVerifit.DeviceName, SelectedVerifit.SerialNumber), 
            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1723504),
            MessageBoxButtons.YesNo, 
            CustomMessageBoxIcon.Question) == CustomMessageBoxResult.Yes)
        {
            // DeviceName is cleared first so the list updates, and then the persisted entry is
            // deleted and saved.
            SelectedVerifit.DeviceName = null;

            VerifitDeviceNames.Instance.DeleteDeviceName(SelectedVerifit.Id);
            VerifitDeviceNames.Instance.Save();

            _deleteDeviceNameCommand.FireCanExecuteChanged();
        }
    }

	#endregion Properties - Settings

	/// <summary>
	/// Validate that the ip address is valid ipv4 (format and part value).
	/// </summary>
	/// <param name="ipAddress">Ip address to validate.</param>
	/// <returns>True if valid, otherwise, false.</returns>
	private bool IsValidIPAddress(string ipAddress)
	{
		// Validate IP address only contains 4 parts seperated by a period
		var parts = ipAddress.Split('.');

		if (parts.Length != 4)
		{
			return false;
		}

		// Validate for each part of the IP address are between 0 - 255
		foreach (var part in parts)
		{
			// NumberStyles.None accepts digits only, so a part like " 12" or
			// "+5" is rejected.
			if (!int.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out var intPart))
			{
				return false;
			}

			if (intPart is < 0 or > 255)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Validate ipv4 address range.
	/// </summary>
	/// <param name="ipAddressFrom">First ip address. If valid, part 1 and 2 must match with ipAddressTo. Part 3 and 4 must be less then or equal to ipAddressTo. </param>
	/// <param name="ipAddressTo">Second ip address. If valid, part 1 and 2 must match with ipAddressFrom. Part 3 and 4 must be greater then or equal to ipAddressFrom. </param>
	/// <returns>True if valid, otherwise, false.</returns>
	private bool IsValidIPAddressRange(string ipAddressFrom, string ipAddressTo)
	{
		try
		{
			// Validate if both sides of the ip address are valid
			if (!IsValidIPAddress(ipAddressFrom) || !IsValidIPAddress(ipAddressTo))
			{
				return false;
			}

			var parts1 = ipAddressFrom.Split('.');
			var parts2 = ipAddressTo.Split('.');

			// The first two parts of the IP address must match
			if (parts1[0] != parts2[0] || parts1[1] != parts2[1])
			{
				return false;
			}

			if (int.Parse(parts1[2], CultureInfo.InvariantCulture) > int.Parse(parts2[2], CultureInfo.InvariantCulture) ||
				int.Parse(parts1[3], CultureInfo.InvariantCulture) > int.Parse(parts2[3], CultureInfo.InvariantCulture))
			{
				return false;
			}
		}
		catch (Exception)
		{
			return false;
		}

		return true;
	}

	public string Error => string.Empty;

	/// <summary>
	/// IDataErrorInfo indexer: returns the same messages as CheckEntries, so field errors show
	/// while typing and also block Apply.
	/// </summary>
	public string this[string propertyName]
	{
		get
		{
			switch (propertyName)
			{
				case nameof(IPAddressFrom):
					if (!ScanNetworkForVerifits)
					{
						return string.Empty;
					}
					if (!IsValidIPAddress(IPAddressFrom))
					{
						return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1723363);
					}
					if (!IsValidIPAddressRange(IPAddressFrom, IPAddressTo))
					{
						return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1725500);
					}
					return string.Empty;
				case nameof(IPAddressTo):
					if (!ScanNetworkForVerifits)
					{
						return string.Empty;
					}
					if (!IsValidIPAddress(IPAddressTo))
					{
						return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1723363);
					}
					if (!IsValidIPAddressRange(IPAddressFrom, IPAddressTo))
					{
						return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._1725500);
					}
					return string.Empty;
				default:
					return string.Empty;
			}
		}
	}
}

/// <summary>
/// Verifit instrument details
/// </summary>
public class Verifit : PropertyChangedViewModel
{
	private string _model;
	private string _serialNumber;
	private string _ipAddress;
	private string _ipPort;
	private string _enabled;
	private string _deviceName;

	/// <summary>
	/// Either part can be null, giving for example ":123"; this value is used as the key for stored
	/// device names.
	/// </summary>
	public string Id => $"{_model}:{_serialNumber}";
	public string Model
	{
		get => _model;
		set
		{
			_ = SetProperty(ref _model, value, nameof(Model));
			OnPropertyChanged(nameof(Id));
		}
	}

	public string SerialNumber
	{
		get => _serialNumber;
		set
		{
			_ = SetProperty(ref _serialNumber, value, nameof(SerialNumber));
			OnPropertyChanged(nameof(Id));
		}
	}

	public string IPAddress
	{
		get => _ipAddress;
		set => SetProperty(ref _ipAddress, value, nameof(IPAddress));
	}

	public string IPPort
	{
		get => _ipPort;
		set => SetProperty(ref _ipPort, value, nameof(IPPort));
	}

	public string Enabled
	{
		get => _enabled;
		set => SetProperty(ref _enabled, value, nameof(Enabled));
	}

	public string DeviceName
	{
		get => _deviceName;
		set => SetProperty(ref _deviceName, value, nameof(DeviceName));
	}
}

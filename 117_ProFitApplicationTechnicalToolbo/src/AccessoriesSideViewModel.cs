/*
 * Backs one hearing aid side's list of broadcast (BLE BIS) records and its bonded devices. When
 * the feature is present and the instrument is live, the constructor reads the records AFS file
 * into BleBisRecords, loads bonded devices from ILEAudioDeviceService and builds the commands. The
 * commands edit the collection in memory, any collection change marks IsDirty, and
 * UpdateBleBisRecords writes the whole file back. Two instances are paired through
 * OtherSideAccessoriesSideViewModel; while ApplyChangesBinaurally is on, list edits, writes and
 * discards are repeated on the other side, with checks that stop the two sides from calling each
 * other back. Bonded-device removal runs through the device service, and the displayed list is
 * rebuilt on the dispatcher from its BondedDevicesChanged event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;
using PRINOZO.Fitting.Services.LEAudioDevice;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// One instance per side. A paired instance reaches into the other's private fields, such as
    /// _fittingInstrument and _isUpdatingBleBisRecords.
    /// </summary>
    public class AccessoriesSideViewModel:ViewModelBase
    {
        private readonly Side                     _side;
        private readonly IFittingInstrument       _fittingInstrument;
        private readonly ILEAudioDeviceService    _deviceService;
        /// <summary>
        /// Leading version bytes of the records file, kept from the last read that returned data
        /// and written back unchanged ahead of the records. Null until such a read.
        /// </summary>
        private          byte[]                   _versionBytes;
        /// <summary>
        /// The text typed into the address and code boxes. It only becomes a record when
        /// AddOrUpdateFlooGooRecord runs.
        /// </summary>
        private          string                   _flooGooAddress;
        private          string                   _flooGooBroadcastCode;
        /// <summary>
        /// Raw checkbox state. The public getter also requires a supported other side.
        /// </summary>
        private          bool                     _isApplyingChangesBinaurallyEnabled;
        private          bool                     _isApplyingChangesBinaurallyInfoTipDisplayed;
        private          AccessoriesSideViewModel _otherSideAccessoriesSideViewModel;
        /// <summary>
        /// Set only while this side asks the other side to write, so the other side's
        /// UpdateBleBisRecords sees it and does not call back.
        /// </summary>
        private          bool                     _isUpdatingBleBisRecords;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fittingInstrument">The <see cref="IFittingInstrument"/> to access the device.</param>
        public AccessoriesSideViewModel(IFittingInstrument fittingInstrument)
        {
            _fittingInstrument = fittingInstrument;
            _side              = fittingInstrument.Side;

            // Any other source, or a live one that cannot communicate, leaves IsSupported false,
            // so no file read or write is attempted.
            var isLiveInstrument = _fittingInstrument.Source == FittingInstrumentSource.Live && _fittingInstrument.CanCommunicateWithLiveInstrument;
            var featureAccess = _fittingInstrument.VirtualHearingAid.GetComponent<IAccessoriesLEAudioFeature>();
            // When false, BleBisRecords, BondedDevices, the device service and every command stay
            // null, which is why Dispose checks for null.
            IsSupported = featureAccess != null && isLiveInstrument;
            if (IsSupported)
            {
                BleBisRecords = new ObservableCollection<BleBisRecord>();

                _deviceService = _fittingInstrument.MarketedHearingAidController.HearingAidController.GetComponent<ILEAudioDeviceService>();
                this.BondedDevices = new ObservableCollectionEx<BondedDeviceViewModel>();
                // With no device service, BondedDevices starts empty instead of failing.
                this.BondedDevices.AddRange(this._deviceService?.BondedDevices.Select(x => new BondedDeviceViewModel(x)).ToList() ?? new List<BondedDeviceViewModel>());
                if (isLiveInstrument && this._deviceService != null)
                {
                    // Keeps BondedDevices in step with the device. The subscription is removed in
                    // Dispose.
                    this._deviceService.BondedDevicesChanged += this.DeviceServiceOnBLEBondedDevicesChanged;
                }

                var accessoriesLeaAudioFeatureAccess    = featureAccess as ILEAudioDeviceServiceAccess;
                // Slot capacity of the file. Both the add checks and the read loop use it.
                BroadcastDeviceListSize = accessoriesLeaAudioFeatureAccess.BroadcastDeviceListSize;
                // Records are loaded before the CollectionChanged handler is attached, so the
                // initial load does not mark the view dirty.
                ReadBleBisRecordsFromAfsFile();
                BleBisRecords.CollectionChanged += BleBisRecords_CollectionChanged;
                // Commands must exist before the FlooGoo properties are set below, because those
                // setters call AddOrUpdateFlooGooRecordCommand.FireCanExecuteChanged.
                AddFakeBroadcastDeviceCommand = new DelegateCommand(AddFakeBroadcastDevice, CanAddAdditionalBroadcastDevice);
                AddFakeTVStreamerCommand =  new DelegateCommand(AddFakeTVStreamer, CanAddAdditionalBroadcastDevice);
                AddOrUpdateFlooGooRecordCommand = new DelegateCommand(AddOrUpdateFlooGooRecord, CanAddOrUpdateFlooGooDevice);
                RemoveSelectedBroadcastDeviceCommand =
                    new DelegateCommand(RemoveSelectedBroadcastDevice, CanRemoveSelectedBroadcastDevice);
                ClearBroadcastDevicesCommand = new DelegateCommand(ClearBroadcastDevices, CanClearBroadcastDevices);
                // Writing also needs _versionBytes, since UpdateBleBisRecords starts the file with
                // them. After a failed or empty first read the write stays disabled even when the
                // list is dirty.
                UpdateBleBisRecordsCommand = new DelegateCommand(UpdateBleBisRecords, obj => CanUpdateBleBisRecords(obj) && _versionBytes != null);
                DiscardChangesCommand = new DelegateCommand(DiscardChanges, CanUpdateBleBisRecords);
                SelectionChangedCommand = new DelegateCommand(SelectionChanged);
                // The command only sets the flag to true.
                ApplyingChangesBinaurallyInformationCommand = new DelegateCommand(obj => IsApplyingChangesBinaurallyInfoTipDisplayed = true);
                BondedDevicesSelectionChangedCommand   = new DelegateCommand(this.BondedDevicesSelectionChanged);
                this.RemoveSelectedBondedDeviceCommand = new DelegateCommand(this.RemoveSelectedBondedDevice, this.CanRemoveSelectedBondedDevice);
                this.RemoveSelectedBondedDeviceBinauralCommand = new DelegateCommand(this.RemoveSelectedBondedDeviceBinaural, this.CanRemoveSelectedBondedDeviceBinaural);

                // Prefills the address and code boxes from a stored record with FlooGooProductId,
                // if one exists.
                if (BleBisRecords.Any(x => x.ProductId.SequenceEqual(BleBisRecordConstants.FlooGooProductId)))
                {
                    BleBisRecord flooGoo = BleBisRecords.FirstOrDefault(x => x.ProductId.SequenceEqual(BleBisRecordConstants.FlooGooProductId));
                    byte[]   address      = flooGoo.Address;
                    byte[]   broadcastCode       = flooGoo.BroadcastCode;
                    // Stored address bytes are in reverse order of the shown text. For example,
                    // stored 66 55 44 33 22 11 is shown as the pairs 11, 22, 33, 44, 55, 66 joined
                    // by ':'.
                    FlooGooAddress = address.Reverse().ConvertToTypedEnumerable<byte>().ToHexString(":");
                    // The 16-byte code field is zero padded, so trailing '\0' characters are
                    // trimmed for display.
                    FlooGooBroadcastCode = Encoding.ASCII.GetString(broadcastCode, 0, broadcastCode.Length).Trim('\0');
                }
                else
                {
                    // Defaults used when no such record exists. The address has only three groups,
                    // so IsValidMacAddress is false and AddOrUpdateFlooGooRecordCommand stays
                    // disabled until six groups are entered.
                    FlooGooAddress = "5C:B6:CC";
                    FlooGooBroadcastCode = "listen2EMSi5340+";
                }

            }
        }

        /// <summary>
        /// Gets a value for whether the BLE_BIS_RECORDS are supported by the firmware.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Gets or sets whether the content of the object has been edited or changed.
        /// </summary>
        public bool IsDirty { get; set; }

        /// <summary>
        /// Gets the max number of BLE BIS Record items that can be stored in the BleBisRecords AFS file.
        /// </summary>
        public int BroadcastDeviceListSize { get; }

        /// <summary>
        /// Gets or sets the FlooGoo MAC address.
        /// </summary>
        public string FlooGooAddress
        {
            get => _flooGooAddress;
            set
            {
                SetProperty(ref _flooGooAddress, value);
                // IsValidMacAddress is computed from this property, so its change is raised here.
                OnPropertyChanged(nameof(IsValidMacAddress));
                AddOrUpdateFlooGooRecordCommand.FireCanExecuteChanged();

                // Mirrors only when the values differ. The other side's setter then finds them
                // equal and stops instead of echoing back.
                if (ApplyChangesBinaurally && OtherSideAccessoriesSideViewModel.FlooGooAddress != FlooGooAddress)
                {
                    OtherSideAccessoriesSideViewModel.FlooGooAddress = FlooGooAddress;
                    OtherSideAccessoriesSideViewModel.OnPropertyChanged(nameof(IsValidMacAddress));
                    OtherSideAccessoriesSideViewModel.AddOrUpdateFlooGooRecordCommand.FireCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Gets a value for whether the MAC address value is a valid one.
        /// </summary>
        public bool IsValidMacAddress
        {
            get
            {
                if (string.IsNullOrWhiteSpace(FlooGooAddress))
                {
                    return false;
                }
                // Six two-digit hex groups with ':' or '-' between them; each separator is checked
                // on its own, so they may be mixed. 0A:1B:2C:3D:4E:5F matches and 0A1B2C3D4E5F
                // does not.
                var regex = new Regex(@"^([0-9A-Fa-f]{2}[:-]){5}([0-9A-Fa-f]{2})$");
                return regex.IsMatch(FlooGooAddress);
            }
        }

        /// <summary>
        /// Gets or sets the FlooGooBroadcastCode
        /// </summary>
        public string FlooGooBroadcastCode
        {
            get => _flooGooBroadcastCode;
            set
            {
                SetProperty(ref _flooGooBroadcastCode, value);
                AddOrUpdateFlooGooRecordCommand.FireCanExecuteChanged();

                // Same mirroring rule as FlooGooAddress: the other side stops once the codes are
                // equal.
                if (ApplyChangesBinaurally && OtherSideAccessoriesSideViewModel.FlooGooBroadcastCode != FlooGooBroadcastCode)
                {
                    OtherSideAccessoriesSideViewModel.FlooGooBroadcastCode = FlooGooBroadcastCode;
                    OtherSideAccessoriesSideViewModel.AddOrUpdateFlooGooRecordCommand.FireCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// If true, the any BIS records and bonded devices should be applied to both hearing aids when they are available.
        /// </summary>
        public bool ApplyChangesBinaurally
        {
            // True only when the checkbox is on and a paired other side exists and is supported.
            // So every binaural branch below can use OtherSideAccessoriesSideViewModel without a
            // null check.
            get => _isApplyingChangesBinaurallyEnabled && OtherSideAccessoriesSideViewModel?.IsSupported == true;
            set
            {
                // Stores value only when both sides are supported. When SetProperty reports a
                // change and the other side differs, the other side is set too; its setter then
                // finds this side matching and stops, so the pair toggles together.
                if (SetProperty(ref _isApplyingChangesBinaurallyEnabled, CanApplyChangesBinaurally && value) &&
                    IsSupported &&
                    OtherSideAccessoriesSideViewModel != null &&
                    OtherSideAccessoriesSideViewModel.ApplyChangesBinaurally != value)
                {
                    OtherSideAccessoriesSideViewModel.ApplyChangesBinaurally = value;
                }
            }
        }

        /// <summary>
        /// Both sides must be supported before the checkbox value can be stored as true.
        /// </summary>
        public bool CanApplyChangesBinaurally => IsSupported && OtherSideAccessoriesSideViewModel?.IsSupported == true;

        /// <summary>
        /// True if the ApplyingChangesBinaurallyInfoTip is currently displayed; otherwise, false.
        /// </summary>
        public bool IsApplyingChangesBinaurallyInfoTipDisplayed
        {
            get => _isApplyingChangesBinaurallyInfoTipDisplayed;
            set => SetProperty(ref _isApplyingChangesBinaurallyInfoTipDisplayed, value);
        }

        /// <summary>
        /// Gets the text/description for ApplyingChangesBinaurallyCheckbox.
        /// </summary>
        public string ApplyingChangesBinaurallyInfoTip => "Enabling this checkbox will sync both the left and right:\n" +
                                                          "1. Any device that is added (Broadcast, TV Streamer, FlooGoo, etc) will be added to both sides\n" +
                                                          "2. Any device that is removed will be removed from both sides if applicable\n" +
                                                          "3. 'Clear' will clear both lists\n" +
                                                          "4. 'Write Changes' will write all pending changes to both hearing aids\n" +
                                                          "5. 'Discard Changes' will clear both lists and repopulate based on the current state of the hearing aid";


        /// <summary>
        /// Gets a list of the <see cref="BleBisRecord"/> items for the BLE_BIS_RECORDS AFS file.
        /// </summary>
        public ObservableCollection<BleBisRecord> BleBisRecords { get; }

        /// <summary>
        /// Gets or sets the view model fo the other side's accessories.
        /// </summary>
        public AccessoriesSideViewModel OtherSideAccessoriesSideViewModel
        {
            get => _otherSideAccessoriesSideViewModel;
            set
            {
                if (SetProperty(ref _otherSideAccessoriesSideViewModel, value))
                {
                    // Pairing turns binaural mode on when the new partner is supported and off
                    // otherwise. The extra notification covers the getter's dependency on the
                    // partner, which SetProperty does not raise when the stored flag is unchanged.
                    ApplyChangesBinaurally = value.IsSupported;
                    OnPropertyChanged(nameof(ApplyChangesBinaurally));
                }
            }
        }


        /// <summary>
        /// Byte widths of the parsed fields in the order Encrypted, AddressType, Address,
        /// BroadcastId, BroadcastCode, Name, ProductId, ProductVersion, VendorId, Age. They sum to
        /// 67, and ParseByteArray expects one byte more per slot.
        /// </summary>
        readonly int[] _expectedLengths = [1, 1, 6, 4, 16, 32, 2, 2, 2, 1];

        #region AddFakeBroadcastDeviceCommand

        /// <summary>
        /// Gets the command to add a fake BIS record.
        /// </summary>
        public DelegateCommand AddFakeBroadcastDeviceCommand { get; private set; }

        /// <summary>
        /// Add's a fake BIS record to the list of BIS records.
        /// </summary>
        /// <param name="obj">Not Used.</param>
        private void AddFakeBroadcastDevice(object? obj)
        {
            // A default-constructed record; its field contents come from BleBisRecord.
            var fakeData = new BleBisRecord();

            // Index of the last record, or -1 for an empty list, since LastOrDefault gives null
            // and IndexOf does not find it. With 3 records the new one goes to index 3; with none,
            // to index 0.
            var insertIndex = BleBisRecords.IndexOf(BleBisRecords.LastOrDefault());
            BleBisRecords.Insert(insertIndex + 1, fakeData);
            // The insert already raised CollectionChanged and set IsDirty. This refresh checks the
            // add buttons against the new count.
            FireCanExecuteChanged();

            // The other list is edited directly, not through its command, so nothing comes back to
            // this side. Its CanExecute check keeps it within its own capacity.
            if (ApplyChangesBinaurally && OtherSideAccessoriesSideViewModel.AddFakeBroadcastDeviceCommand.CanExecute(null))
            {
                insertIndex = OtherSideAccessoriesSideViewModel.BleBisRecords.IndexOf(OtherSideAccessoriesSideViewModel.BleBisRecords.LastOrDefault());
                // One record instance is shared by both lists. RemoveSelectedBroadcastDevice
                // finds the other side's entry by equal field values.
                OtherSideAccessoriesSideViewModel.BleBisRecords.Insert(insertIndex + 1, fakeData);

                // The insert also marks the other side dirty through that side's CollectionChanged
                // handler.
                OtherSideAccessoriesSideViewModel.FireCanExecuteChanged();
            }
        }

        /// <summary>
        /// <see cref="AddFakeBroadcastDeviceCommand"/> can execute if there is available space for an additional BLE BIS Record entry.
        /// </summary>
        /// <param name="obj">not used.</param>
        /// <returns><see cref="AddFakeBroadcastDeviceCommand"/>.</returns>
        private bool CanAddAdditionalBroadcastDevice(object? obj)
        {
            // Shared by both fake-add commands. For example, with BroadcastDeviceListSize 10,
            // adding stops once the tenth record is in the list.
            return BleBisRecords.Count < BroadcastDeviceListSize;
        }

        #endregion

        #region RemoveSelectedBroadcastDeviceCommand

        /// <summary>
        /// Gets the command to remove the selected BIS record.
        /// </summary>
        public DelegateCommand RemoveSelectedBroadcastDeviceCommand { get; private set; }

        /// <summary>
        /// The command parameter is the selected list item.
        /// </summary>
        private void RemoveSelectedBroadcastDevice(object? obj)
        {
            if (obj is BleBisRecord dataToRemove)
            {
                BleBisRecords.Remove(dataToRemove);
                FireCanExecuteChanged();

                if (ApplyChangesBinaurally)
                {
                    // The match is by field values, so a record with the same contents is found
                    // on the other side. If nothing matches, Remove receives null and removes
                    // nothing.
                    var otherSideData = OtherSideAccessoriesSideViewModel.BleBisRecords.FirstOrDefault(x => x == dataToRemove);
                    OtherSideAccessoriesSideViewModel.BleBisRecords.Remove(otherSideData);
                }
            }
        }

        /// <summary>
        /// <see cref="RemoveSelectedBroadcastDeviceCommand"/> can execute if the selected object is an instance of <see cref="BleBisRecord"/>.
        /// </summary>
        /// <param name="obj">not used.</param>
        /// <returns><see cref="RemoveSelectedBroadcastDeviceCommand"/>.</returns>
        private bool CanRemoveSelectedBroadcastDevice(object? obj)
        {
            return obj is BleBisRecord;
        }

        #endregion

        #region ClearBroadcastDevicesCommand

        /// <summary>
        /// Gets the command to clear all BIS records and placeholders.
        /// </summary>
        public DelegateCommand ClearBroadcastDevicesCommand { get; private set; }

        /// <summary>
        /// Removes all records from the BleBisRecords list.
        /// </summary>
        /// <param name="obj">not used.</param>
        private void ClearBroadcastDevices(object? obj)
        {
            // Clearing raises CollectionChanged, which marks the view dirty so that the empty list
            // can be written.
            BleBisRecords.Clear();
            FireCanExecuteChanged();

            // Once this side is empty, its own clear check is false. So when the other side runs
            // this command and checks back, it stops instead of recursing.
            if (ApplyChangesBinaurally && OtherSideAccessoriesSideViewModel.ClearBroadcastDevicesCommand.CanExecute(null))
            {
                OtherSideAccessoriesSideViewModel.ClearBroadcastDevicesCommand.Execute(null);
            }
        }

        /// <summary>
        /// <see cref="ClearBroadcastDevicesCommand"/> can execute if there are records in the list of BIS records.
        /// </summary>
        /// <param name="obj">not used.</param>
        /// <returns><see cref="ClearBroadcastDevicesCommand"/>.</returns>
        private bool CanClearBroadcastDevices(object? obj)
        {
            return BleBisRecords.Any();
        }

        #endregion

        #region Add Fake TV Streamer

        /// <summary>
        ///Gets the <see cref="DelegateCommand"/> to add a fake TV Streamer record.
        /// </summary>
        public DelegateCommand AddFakeTVStreamerCommand { get; private set; }

        /// <summary>
        /// Add's a fake BIS record to the list of BIS records with the productId of 0x11 0x00 below the last added BIS record with this unique productId.
        /// </summary>
        /// <param name="obj">Not Used.</param>
        private void AddFakeTVStreamer(object obj)
        {
            // Placeholder with a fixed vendor id, TVStreamerProductId and product version 01 00.
            // Other fields keep BleBisRecord's defaults.
            var fakeData = new BleBisRecord()
            {
                VendorId       = BleBisRecordConstants.ZenrovioVendorId,
                ProductId      = BleBisRecordConstants.TVStreamerProductId,
                ProductVersion = new byte[] { 0x01, 0x00 }
            };
            // Goes right after the last record with TVStreamerProductId, so these records stay
            // together. With none, IndexOf gets null, returns -1, and the record goes to the top.
            // For [A, TV, B] it lands at index 2, before B.
            var insertIndex = BleBisRecords.IndexOf(BleBisRecords.LastOrDefault(x => x.ProductId.SequenceEqual(BleBisRecordConstants.TVStreamerProductId)));
            BleBisRecords.Insert(insertIndex + 1, fakeData);
            FireCanExecuteChanged();

            // The same placement rule is applied separately to the other list, where the streamer
            // position may differ. The same instance goes into both lists.
            if (ApplyChangesBinaurally && OtherSideAccessoriesSideViewModel.AddFakeTVStreamerCommand.CanExecute(null))
            {
                insertIndex = OtherSideAccessoriesSideViewModel.BleBisRecords.IndexOf(OtherSideAccessoriesSideViewModel.BleBisRecords.LastOrDefault(x => x.ProductId.SequenceEqual(BleBisRecordConstants.TVStreamerProductId)));
                OtherSideAccessoriesSideViewModel.BleBisRecords.Insert(insertIndex + 1, fakeData);

                OtherSideAccessoriesSideViewModel.FireCanExecuteChanged();
            }
        }

        #endregion

        #region AddOrUpdateFlooGooRecordCommand

        /// <summary>
        /// Gets <see cref="DelegateCommand"/> to add the FlooGoo to the list of BIS records.
        /// </summary>
        public DelegateCommand AddOrUpdateFlooGooRecordCommand { get; private set; }

        /// <summary>
        /// Builds a full record from FlooGooAddress and FlooGooBroadcastCode and replaces every
        /// record with FlooGooProductId. After it runs, the list holds exactly one such record, at
        /// the end.
        /// </summary>
        private void AddOrUpdateFlooGooRecord(object obj)
        {
            byte[] encrypted = { 0x01 };
            byte[] addressType = { 0x00 };
            // Parses the typed text and reverses it into stored byte order, the inverse of the
            // display conversion in the constructor and DiscardChanges.
            byte[] address = GetMACAddressBytesFromString(FlooGooAddress).Reverse().ToArray();
            byte[] broadcastCode = Encoding.ASCII.GetBytes(FlooGooBroadcastCode);
            // The broadcast code field is 16 bytes, so shorter ASCII codes are padded with zero
            // bytes. The reader trims these zeros when it shows the code. A code longer than 16
            // bytes is cut to 16 bytes here.
            if (broadcastCode.Length != 16)
            {
                byte[] newArray = new byte[16];
                Array.Copy(broadcastCode, newArray, Math.Min(broadcastCode.Length, 16));
                broadcastCode = newArray;
            }
            // Name stays as 32 zero bytes.
            byte[] name = new byte[32];
            byte[] productVersion = { 0x01 , 0x00 };
            byte[] vendorId = {0x00,0x00};
            byte[] age = { 0x01 };
            BleBisRecord flooGooRecord = new BleBisRecord()
            {
                Encrypted = encrypted,
                AddressType = addressType,
                Address = address,
                BroadcastId = BleBisRecordConstants.FlooGooBroadcastId,
                BroadcastCode = broadcastCode,
                Name = name,
                ProductId = BleBisRecordConstants.FlooGooProductId,
                ProductVersion = productVersion,
                VendorId = vendorId,
                Age = age
            };

            // ToList takes a snapshot of the matches, so removing from BleBisRecords inside the
            // loop does not break the enumeration.
            foreach (BleBisRecord record in BleBisRecords.Where(x => x.ProductId.SequenceEqual(BleBisRecordConstants.FlooGooProductId)).ToList())
            {
                BleBisRecords.Remove(record);
            }
            BleBisRecords.Add(flooGooRecord);
            FireCanExecuteChanged();

            // The other side gets the same record instance. Its CanExecute is judged against its
            // own list and its mirrored address and code.
            if (ApplyChangesBinaurally && OtherSideAccessoriesSideViewModel.AddOrUpdateFlooGooRecordCommand.CanExecute(null))
            {
                foreach (BleBisRecord record in OtherSideAccessoriesSideViewModel.BleBisRecords.Where(x => x.ProductId.SequenceEqual(BleBisRecordConstants.FlooGooProductId)).ToList())
                {
                    OtherSideAccessoriesSideViewModel.BleBisRecords.Remove(record);
                }
                OtherSideAccessoriesSideViewModel.BleBisRecords.Add(flooGooRecord);

                OtherSideAccessoriesSideViewModel.FireCanExecuteChanged();
            }
        }

        /// <summary>
        /// With no existing record, it needs a valid address and a free slot. With one, it needs a
        /// valid address and a changed address or code, because replacing leaves the count
        /// unchanged.
        /// </summary>
        private bool CanAddOrUpdateFlooGooDevice(object? obj)
        {
            bool spaceAvailable = BleBisRecords.Count < BroadcastDeviceListSize;
            BleBisRecord? record = BleBisRecords.FirstOrDefault(x => x.ProductId.SequenceEqual(BleBisRecordConstants.FlooGooProductId));
            if (record != null)
            {
                // Compared in stored, reversed byte order.
                bool addressChanged = !record.Address.SequenceEqual(GetMACAddressBytesFromString(FlooGooAddress).Reverse().ToArray());
                bool broadcastCodeChanged = !record.BroadcastCode.SequenceEqual(Encoding.ASCII.GetBytes(FlooGooBroadcastCode));
                return IsValidMacAddress && (addressChanged || broadcastCodeChanged);
            }
            else
            {
                return IsValidMacAddress && spaceAvailable;
            }
        }

        #endregion

        #region UpdateBleBisRecordsCommand

        /// <summary>
        /// Gets the command to update the AFS file with the data in the list.
        /// </summary>
        public DelegateCommand UpdateBleBisRecordsCommand { get; private set; }

        /// <summary>
        /// Writes the novalue bytes and records in the list to the AFS file.
        /// </summary>
        /// <param name="obj">not used.</param>
        private void UpdateBleBisRecords(object? obj)
        {
            // File layout: version bytes, then each record's GetBytes in list order, then 0xFF up
            // to BleBisRecordFileLength. The reader treats an all-0xFF slot as empty, so the fill
            // marks the unused slots.
            int numBytesWritten = 0;
            byte[] bytesToWrite = new byte[964];

            // Reached through the command, whose CanExecute requires _versionBytes to be set.
            _versionBytes.CopyTo(bytesToWrite, numBytesWritten);
            numBytesWritten += _versionBytes.Length;

            foreach (var record in BleBisRecords)
            {
                byte[] recordBytes = record.GetBytes();
                recordBytes.CopyTo(bytesToWrite, numBytesWritten);
                numBytesWritten += recordBytes.Length;
            }

            // Example: with one 68-byte record after the version bytes, every byte from the
            // version length plus 68 up to the file length becomes 0xFF.
            for (; numBytesWritten < BleBisRecordConstants.BleBisRecordFileLength; numBytesWritten++)
            {
                bytesToWrite[numBytesWritten] = byte.MaxValue;
            }

            // Rewrites the whole file from offset 0, with readActivePartition set.
            var taskWriteAfsFile = new ProFit.Framework.Communications.TasksAndTaskRunner.Tasks.TaskWriteAfsFile(
                _side,
                BleBisRecordConstants.BleBisRecordsFileId,
                FileTypeIds.Custom,
                readActivePartition: true,
                offset: 0,
                data: bytesToWrite);

            // IsDirty is cleared only when the task ran and completed. On failure the list stays
            // dirty and the button stays enabled for another try.
            if (_fittingInstrument.CommServices.CommunicationsManager.TaskRunner.ExecuteTask(taskWriteAfsFile) && taskWriteAfsFile.Status == CommunicationsTaskStatus.Completed)
            {
                IsDirty = false;
            }
            FireCanExecuteChanged();

            // This side sets its flag before asking the other side to write. The other side
            // reaches this check, sees the flag on this instance and does not call back. The other
            // side writes only if it is dirty and has its own version bytes.
            if (ApplyChangesBinaurally && !OtherSideAccessoriesSideViewModel._isUpdatingBleBisRecords && OtherSideAccessoriesSideViewModel.UpdateBleBisRecordsCommand.CanExecute(null))
            {
                _isUpdatingBleBisRecords = true;
                try
                {
                    OtherSideAccessoriesSideViewModel.UpdateBleBisRecordsCommand.Execute(null);
                }
                finally
                {
                    // The finally block clears the flag even if the other side's write throws.
                    _isUpdatingBleBisRecords = false;
                }
            }
        }

        /// <summary>
        /// <see cref="UpdateBleBisRecordsCommand"/> can execute if a change has occurred to the list.
        /// </summary>
        /// <param name="obj">not used.</param>
        /// <returns><see cref="UpdateBleBisRecordsCommand"/>.</returns>
        private bool CanUpdateBleBisRecords(object? obj)
        {
            return IsDirty;
        }

        #endregion

        #region DiscardChangesCommand

        /// <summary>
        /// Gets the command to clear the UI records and repopulate from the AFS file.
        /// </summary>
        public DelegateCommand DiscardChangesCommand { get; private set; }

        /// <summary>
        /// Clears the UI records and repopulates from the AFS file.
        /// </summary>
        /// <param name="obj">not used.</param>
        private void DiscardChanges(object? obj)
        {
            // Clearing and reloading raise CollectionChanged and set IsDirty; it is reset below
            // once loading is done.
            BleBisRecords.Clear();
            // If the read fails, the list stays empty and _versionBytes keeps its earlier value.
            ReadBleBisRecordsFromAfsFile();

            BleBisRecord? flooGoo = BleBisRecords.FirstOrDefault(x => x.ProductId.SequenceEqual(BleBisRecordConstants.FlooGooProductId));
            // Without a stored record, the address and code boxes keep their current text.
            if (flooGoo != null)
            {
                FlooGooAddress = flooGoo.Address.Reverse().ConvertToTypedEnumerable<byte>().ToHexString(":");
                FlooGooBroadcastCode = Encoding.ASCII.GetString(flooGoo.BroadcastCode, 0, flooGoo.BroadcastCode.Length).Trim('\0');
            }

            // Must come after the reload, which set it true, and before the binaural call. The
            // other side then finds this side's discard command disabled and does not discard
            // back.
            IsDirty = false;
            FireCanExecuteChanged();

            if (ApplyChangesBinaurally && OtherSideAccessoriesSideViewModel.DiscardChangesCommand.CanExecute(null))
            {
                OtherSideAccessoriesSideViewModel.DiscardChangesCommand.Execute(null);
            }
        }

        #endregion

        #region SelectionChangedCommand

        /// <summary>
        /// Get the command for changing the selected item in the lists.
        /// </summary>
        public DelegateCommand SelectionChangedCommand { get; private set; }

        /// <summary>
        /// Only the broadcast remove command depends on the list selection, so only it is
        /// refreshed.
        /// </summary>
        public void SelectionChanged(object sender)
        {
            RemoveSelectedBroadcastDeviceCommand.FireCanExecuteChanged();
        }

        #endregion

        public ICommand ApplyingChangesBinaurallyInformationCommand { get; }

        /// <summary>
        /// Refreshes all nine commands. They exist only on a supported side, and every caller here
        /// runs on one.
        /// </summary>
        public void FireCanExecuteChanged()
        {
            AddFakeBroadcastDeviceCommand.FireCanExecuteChanged();
            AddFakeTVStreamerCommand.FireCanExecuteChanged();
            AddOrUpdateFlooGooRecordCommand.FireCanExecuteChanged();
            RemoveSelectedBroadcastDeviceCommand.FireCanExecuteChanged();
            ClearBroadcastDevicesCommand.FireCanExecuteChanged();
            UpdateBleBisRecordsCommand.FireCanExecuteChanged();
            DiscardChangesCommand.FireCanExecuteChanged();

            RemoveSelectedBondedDeviceCommand.FireCanExecuteChanged();
            RemoveSelectedBondedDeviceBinauralCommand.FireCanExecuteChanged();
        }

        /// <summary>
        /// Wrappers for the service's bonded devices, replaced as a whole when the service reports
        /// a change.
        /// </summary>
        public ObservableCollectionEx<BondedDeviceViewModel> BondedDevices { get; }

        public DelegateCommand RemoveSelectedBondedDeviceCommand { get; }

        public DelegateCommand RemoveSelectedBondedDeviceBinauralCommand { get; }


        /// <summary>
        /// Removes the device on this side by its ListIndex. If isBinaural, it also removes the
        /// device with the same UniqueId on the other side, by that side's own index, since list
        /// positions may differ between sides. Both removals start together and the caller blocks
        /// until they finish.
        /// </summary>
        private void RemoveBondedDevice(BondedDeviceViewModel bondedDevice, bool isBinaural)
        {
            try
            {
                var tasks = new List<Task>();

                tasks.Add(this._deviceService.RemoveBondedDeviceAsync(bondedDevice.ListIndex));

                if (isBinaural)
                {
                    // A result of -1 means the other side has no such device, so no task is added
                    // for it.
                    var otherSideIndex = this.GetIndexOfOtherSideBondedDevice(bondedDevice.UniqueId);
                    var otherSideDeviceService =
                        OtherSideAccessoriesSideViewModel._fittingInstrument.MarketedHearingAidController.HearingAidController
                            .GetComponent<ILEAudioDeviceService>();
                    if (otherSideIndex != -1)
                    {
                        tasks.Add(otherSideDeviceService.RemoveBondedDeviceAsync(otherSideIndex));
                    }
                }

                Task.WhenAll(tasks).AwaitSynchronously();
            }
            catch (Exception)
            {
                // Swallow the exception as the device already may have been deleted.
            }

            // BondedDevices is not edited here. It is rebuilt by
            // DeviceServiceOnBLEBondedDevicesChanged when the service raises BondedDevicesChanged.
            this.FireCanExecuteChanged();
        }

        /// <summary>
        /// Looks the device up by UniqueId in the other side's service and returns its ListIndex,
        /// or -1 if it is absent. Requires a paired other side.
        /// </summary>
        private int GetIndexOfOtherSideBondedDevice(uint uniqueId)
        {
            var existingItem = OtherSideAccessoriesSideViewModel._fittingInstrument.MarketedHearingAidController.HearingAidController.GetComponent<ILEAudioDeviceService>().BondedDevices.FirstOrDefault(x => x.UniqueId == uniqueId);
            if (existingItem != null)
            {
                return existingItem.ListIndex;
            }

            return -1;
        }

        private void RemoveSelectedBondedDevice(object obj)
        {
            if (obj is BondedDeviceViewModel deviceViewModel)
            {
                RemoveBondedDevice(deviceViewModel, false);
            }
        }

        /// <summary>
        /// Allowed only on a live, communicating instrument and for categories that
        /// BondedDeviceViewModel.CanRemove accepts. A null selection gives false.
        /// </summary>
        private static bool CanRemoveBondedDevice(IFittingInstrument fi, BondedDeviceViewModel bonded)
        {
            var isLiveInstrument      = fi.Source == FittingInstrumentSource.Live && fi.CanCommunicateWithLiveInstrument;

            return isLiveInstrument && bonded?.CanRemove == true;
        }

        private bool CanRemoveSelectedBondedDevice(object obj)
        {
            return CanRemoveBondedDevice(this._fittingInstrument, obj as BondedDeviceViewModel);
        }

        private void RemoveSelectedBondedDeviceBinaural(object obj)
        {
            if (obj is BondedDeviceViewModel deviceViewModel)
            {
                RemoveBondedDevice(deviceViewModel, true);
            }
        }

        /// <summary>
        /// True only when this side can remove the selection, the other side is paired and
        /// supported, its instrument is live, and it holds a device with the same UniqueId.
        /// </summary>
        private bool CanRemoveSelectedBondedDeviceBinaural(object obj)
        {
            if ((obj as BondedDeviceViewModel) is BondedDeviceViewModel deviceViewModel)
            {
                if (CanRemoveSelectedBondedDevice(obj))
                {
                    if (OtherSideAccessoriesSideViewModel?.IsSupported == true)
                    {
                        if (CanRemoveBondedDevice(OtherSideAccessoriesSideViewModel._fittingInstrument, deviceViewModel))
                        {
                            return GetIndexOfOtherSideBondedDevice(deviceViewModel.UniqueId) != -1;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// List item wrapping an IBondedDevice. ListIndex is used for removal and UniqueId for
        /// matching across sides.
        /// </summary>
        public class BondedDeviceViewModel
        {
            private readonly IBondedDevice _device;

            public BondedDeviceViewModel(IBondedDevice device)
            {
                this._device = device;
            }

            /// <summary>
            /// Only these four categories can be removed. Any other category disables both remove
            /// commands.
            /// </summary>
            public bool CanRemove => this._device.DeviceCategory == BondedDeviceCategory.MicrophonePod ||
                                     this._device.DeviceCategory == BondedDeviceCategory.RemoteMicrophone ||
                                     this._device.DeviceCategory == BondedDeviceCategory.RemoteControl ||
                                     this._device.DeviceCategory == BondedDeviceCategory.TvStreamer;

            public int ListIndex => this._device.ListIndex;

            public uint UniqueId => this._device.UniqueId;

            public override string ToString()
            {
                return $"{this._device.DeviceCategory} - {this._device.UniqueId}";
            }
        }

        #region BondedDevicesSelectionChangedCommand

        /// <summary>
        /// Get the command for changing the selected item in the bonded device lists.
        /// </summary>
        public DelegateCommand BondedDevicesSelectionChangedCommand { get; private set; }

        /// <summary>
        /// Handle the selection change for the bond device lists
        /// </summary>
        /// <param name="sender">The list that had its selection changed."></param>
        public void BondedDevicesSelectionChanged(object sender)
        {
            // Both bonded remove commands depend on the selection.
            this.RemoveSelectedBondedDeviceCommand.FireCanExecuteChanged();
            this.RemoveSelectedBondedDeviceBinauralCommand.FireCanExecuteChanged();
        }

        #endregion

        /// <summary>
        /// Reads the values in the AFS file, parse them, then store the <see cref="BleBisRecord"/> items into a list to display to the UI.
        /// </summary>
        private void ReadBleBisRecordsFromAfsFile()
        {
            // Reads the whole records file from offset 0, with readActivePartition set.
            var taskReadAfsFile = new ProFit.Framework.Communications.TasksAndTaskRunner.Tasks.TaskReadAfsFile(
                _side,
                BleBisRecordConstants.BleBisRecordsFileId,
                FileTypeIds.Custom,
                readActivePartition: true,
                offset: 0,
                length: BleBisRecordConstants.BleBisRecordFileLength);

            // If the task fails, nothing is added and _versionBytes is left as it was.
            if (_fittingInstrument.CommServices.CommunicationsManager.TaskRunner.ExecuteTask(taskReadAfsFile) && taskReadAfsFile.Status == CommunicationsTaskStatus.Completed)
            {
                // A completed read with no data leaves _versionBytes unset. UpdateBleBisRecords
                // copies _versionBytes first, so its command stays disabled until a read sets it.
                if (taskReadAfsFile.Result == null)
                {
                    return;
                }
                // The first BleBisRecordsVersionLength bytes are the version header. The rest is a
                // run of fixed-size record slots.
                _versionBytes = taskReadAfsFile.Result.Take(BleBisRecordConstants.BleBisRecordsVersionLength).AsArray();
                IEnumerable<byte> recordBytes = taskReadAfsFile.Result.Skip(BleBisRecordConstants.BleBisRecordsVersionLength);

                // Walks exactly BroadcastDeviceListSize slots. recordBytes is a deferred sequence
                // that gains one more Skip per slot.
                for (int bytesIterator = 0; bytesIterator < BroadcastDeviceListSize; bytesIterator++)
                {
                    IEnumerable<byte> item = recordBytes.Take(BleBisRecordConstants.BleBisIndividualRecordLength);
                    // A slot of 68 bytes that are all 0xFF is empty and skipped, which matches the
                    // 0xFF fill written by UpdateBleBisRecords.
                    if (!item.SequenceEqual(Enumerable.Repeat((byte)0xFF, 68)))
                    {
                        // Splits the slot by _expectedLengths; the last of the 68 bytes is not
                        // copied into any field. A slot cut short at the end of the data fails the
                        // length check and throws.
                        byte[][] parsedByteArray = ParseByteArray(item.ToArray(), _expectedLengths);
                        byte[] encrypted = parsedByteArray[0];
                        byte[] addressType = parsedByteArray[1];
                        byte[] address = parsedByteArray[2];
                        byte[] broadcastId = parsedByteArray[3];
                        byte[] broadcastCode = parsedByteArray[4];
                        byte[] name = parsedByteArray[5];
                        byte[] productId = parsedByteArray[6];
                        byte[] productVersion = parsedByteArray[7];
                        byte[] vendorId = parsedByteArray[8];
                        byte[] age = parsedByteArray[9];
                        var record = new BleBisRecord
                        {
                            Encrypted = encrypted,
                            AddressType = addressType,
                            Address = address,
                            BroadcastId = broadcastId,
                            BroadcastCode = broadcastCode,
                            Name = name,
                            ProductId = productId,
                            ProductVersion = productVersion,
                            VendorId = vendorId,
                            Age = age
                        };
                        BleBisRecords.Add(record);
                    }
                    recordBytes = recordBytes.Skip(BleBisRecordConstants.BleBisIndividualRecordLength);
                }
            }

            // Requires originalArray to be exactly one byte longer than the sum of lengths (67 + 1
            // = 68), otherwise it throws ArgumentException. It copies consecutive runs: byte 0,
            // byte 1, bytes 2-7, 8-11, 12-27, 28-59, 60-61, 62-63, 64-65 and 66.
            byte[][] ParseByteArray(byte[] originalArray, int[] lengths)
            {
                if (originalArray.Length != lengths.Sum() + 1)
                {
                    throw new ArgumentException("Invalid lengths for parsing the byte array.");
                }

                int offset = 0;
                byte[][] parts = new byte[lengths.Length][];
                for (int index = 0; index < lengths.Length; index++)
                {
                    parts[index] = new byte[lengths[index]];
                    Array.Copy(originalArray, offset, parts[index], 0, lengths[index]);
                    offset += lengths[index];
                }

                return parts;
            }
        }

        /// <summary>
        /// Every change, including those the other side makes in binaural mode, marks this side
        /// dirty. Only the write command is refreshed here.
        /// </summary>
        private void BleBisRecords_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true;
            UpdateBleBisRecordsCommand.FireCanExecuteChanged();
        }

        private IEnumerable<byte> GetMACAddressBytesFromString(string macAddress)
        {
            // Takes the separator from the third character: 0A-1B-… gives '-', 0A:1B:… gives ':',
            // 0A 1B … gives ' '. Unseparated text, or text of two characters or fewer, gives null.
            var separator = macAddress.Length > 2 ? macAddress[2] switch
            {
                ' ' => ' ',
                '-' => '-',
                ':' => ':',
                _ => (char?)null
            } : null;

            return macAddress.GetBytesFromHexString(separator);
        }

        /// <summary>
        /// Detaches the two handlers this instance attached. On an unsupported side both sources
        /// are null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (BleBisRecords != null)
                {
                    BleBisRecords.CollectionChanged -= BleBisRecords_CollectionChanged;
                }

                if (_deviceService != null)
                {
                    _deviceService.BondedDevicesChanged -= DeviceServiceOnBLEBondedDevicesChanged;
                }
            }
        }

        private void DeviceServiceOnBLEBondedDevicesChanged(object sender, EventArgs e)
        {
            // Dispatcher.Invoke runs the rebuild synchronously on the application's dispatcher
            // thread, and the thread that raised the event waits until it finishes.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>

            {
                // Fresh wrappers are built from the service's current devices, replacing the old
                // ones.
                this.BondedDevices.ReplaceContents(
                    this._deviceService.BondedDevices.Select(x => new BondedDeviceViewModel(x)));
                this.FireCanExecuteChanged();
            });
        }
    }
}

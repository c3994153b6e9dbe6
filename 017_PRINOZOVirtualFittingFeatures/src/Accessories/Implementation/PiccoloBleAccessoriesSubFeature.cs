/*
 * Tracks which Bluetooth streaming accessories and remote controls are paired in each numbered
 * slot, by reading per-slot parameter value providers, and reports slot changes. Streaming slots
 * take their MAC address from a byte or an int list and their kind from the first product id
 * value. Remote slots take their kind by parsing one string per slot from a shared list. Each list
 * is built lazily, on the first read of its property or on the first change event from its
 * providers. Each rebuild keeps the previous array as a cache, and the check methods compare that
 * cache with the current array. On binaural resolution, the phone and Apple phone call equalizer
 * adjustments are made to depend on the other side's, and those links are disposed on disconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using System.Net.NetworkInformation;

namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation
{
    /// <summary>
    /// One instance serves one side; the two sides find each other through the binaural dependency
    /// injected into _otherSide.
    /// </summary>
    public sealed class PiccoloBleAccessoriesSubFeature :
        IBleAccessoriesSubFeature,
        IBleAccessoriesSubFeatureServiceAccess,
        IBinauralDependencyResolutionListener,
        IDependencyResolutionListener
    {
        /// <summary>
        /// Each unpair and clear-all call opens a transaction from this factory around its
        /// parameter writes.
        /// </summary>
        [NeedsDependency]
        private readonly ISerializationTransactionFactory _serializationTransactionFactory;

        /// <summary>
        /// Supplies the side position used in pairing events and ToString; events raised before it
        /// is injected would fail on its Side access.
        /// </summary>
        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>
        /// The opposite side's instance, read only in the binaural resolution handler to link
        /// equalizer adjustments.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IBleAccessoriesSubFeature _otherSide;

        /// <summary>
        /// Stays false until the first streaming rebuild; the check methods return false while it
        /// is false.
        /// </summary>
        private bool _streamingDeviceListsInitialized;
        /// <summary>
        /// The current streaming snapshot, one entry per slot; each rebuild replaces the whole
        /// array rather than writing into it.
        /// </summary>
        private IBluetoothStreamingAccessory[] _streamingAccessories;
        /// <summary>
        /// The snapshot from the previous rebuild, compared with _streamingAccessories to find the
        /// changed slot.
        /// </summary>
        private IBluetoothStreamingAccessory[] _streamingAccessoriesCache;

        /// <summary>
        /// Product id codes, read from the first value of a slot's product id list; the int-typed
        /// ones still match the byte switch because their values fit in a byte.
        /// </summary>
        public const byte TvsPairedParameterValueCh0 = 1;
        public const byte MfaPairedParameterValueCh0 = 2;
        public const int MiniRemoteMicPairedParameterValueCh0 = 3;
        /// <summary>
        /// Matches the 255 fill written by UnpairStreamingAccessorySlot, so a cleared slot reads
        /// back as StreamingAccessory.None.
        /// </summary>
        public const byte UnpairedParameterValueCh1 = 255;
        public const int NuancePairedParameterValue = 4;

        /// <summary>
        /// Same lazy-init, current and previous roles as the streaming fields, but for remote
        /// slots.
        /// </summary>
        private bool _remoteDeviceListsInitialized;
        private IBluetoothRemoteAccessory[] _remoteAccessories;
        private IBluetoothRemoteAccessory[] _remoteAccessoriesCache;

        public const byte RemoteControlParameterValue = 1;
        public const byte RemoteControlUnpairedParameterValue = 255;

        /// <summary>
        /// One string per remote slot, each parsed as a BluetoothRemoteAccessory name; the whole
        /// remote list is rebuilt when this list changes.
        /// </summary>
        private readonly IParameterValueProvider<List<string>> _pairedDeviceTypesPvp;
        /// <summary>
        /// Each per-slot list below is indexed by slot number, so it needs at least
        /// AccessorySlotCount entries for the loops that read it.
        /// </summary>
        private readonly IReadOnlyList<IParameterValueProvider<List<int>>> _accessAddress;
        /// <summary>
        /// Int form of the MAC address, used only when the byte-list providers below are null.
        /// </summary>
        private readonly IReadOnlyList<IParameterValueProvider<List<int>>> _accessoryBleMacAddressInt;
        private readonly IReadOnlyList<IParameterValueProvider<List<byte>>> _accessoryBleMacAddress;
        private readonly IReadOnlyList<IParameterValueProvider<List<int>>> _channelInfo;
        private readonly IReadOnlyList<IParameterValueProvider<int>> _codecId;
        private readonly IReadOnlyList<IParameterValueProvider<int>> _deviceIndex;
        private readonly IReadOnlyList<IParameterValueProvider<List<int>>> _productId;
        private readonly IReadOnlyList<IParameterValueProvider<int>> _transportVersion;

        /// <summary>
        /// Yields null if the configuration feature, its side or its position is missing, so
        /// ToString still works without them.
        /// </summary>
        private string thisSide
        {
            get
            {
                return _fittingConfigurationFeature?.Side?.Position?.Name;
            }
        }

        /// <summary>
        /// Reads the backing arrays directly, so it does not trigger the first read. Before that
        /// read, the null entries show as empty.
        /// </summary>
        public override string ToString()
        {
            // Each joined entry is the accessory kind, not an address; a null slot adds an empty
            // string between the separators.
            string remotesMacs = string.Join(" | ", _remoteAccessories.Select(x => x?.BluetoothRemoteAccessory));
            string streamerMacs = string.Join(" | ", _streamingAccessories.Select(x => x?.StreamingAccessory));

            // The width of 5 right-aligns the side name, and Invariant keeps the output
            // culture-independent.
            return FormattableString.Invariant($"{thisSide,5} Side Slot-Based BLE Accessories = [Remotes: {remotesMacs}] [Streamers: {streamerMacs}]");
        }

        /// <summary>
        /// Holds the disposables returned by DependsOn until OnBinauralDisconnectReferences
        /// disposes them.
        /// </summary>
        private readonly IList<IDisposable> _binauralDependencies =
            new List<IDisposable>();

        /// <summary>
        /// The slot counts size all four snapshot arrays, and the loops later index every provider
        /// list up to those counts.
        /// </summary>
        public PiccoloBleAccessoriesSubFeature(int accessorySlotCount,
                                               int remoteSlotCount,
                                               IReadOnlyList<IParameterValueProvider<List<int>>> accessAddressPvp,
                                               IReadOnlyList<IParameterValueProvider<List<int>>> accessoryBleMacAddressPvpInt,
                                               IReadOnlyList<IParameterValueProvider<List<byte>>> accessoryBleMacAddressPvp,
                                               IReadOnlyList<IParameterValueProvider<List<int>>> channelInfoPvp,
                                               IReadOnlyList<IParameterValueProvider<int>> codecIdPvp,
                                               IReadOnlyList<IParameterValueProvider<int>> deviceIndexPvp,
                                               IReadOnlyList<IParameterValueProvider<List<int>>> productIdPvp,
                                               IReadOnlyList<IParameterValueProvider<int>> transportVersionPvp,
                                               IParameterValueProvider<List<string>> pairedDeviceTypesPvp,
                                               List<ParameterIdentifier> parameterIdentifiers,
                                               IAdjustment<AccessoryEqualizerPosition> phoneEqualizerAdjustment,
                                               IAdjustment<AccessoryEqualizerPosition> applePhoneCallStreamingEqualizerAdjustment,
                                               IAdjustment<AccessoryEqualizerPosition> miniRemoteMicStreamingEqualizerAdjustment,
                                               IAdjustment<AccessoryEqualizerPosition> nuanceStreamingEqualizerAdjustment,
                                               IAdjustment<AccessoryEqualizerPosition> remoteMicStreamingEqualizerAdjustment,
                                               IAdjustment<AccessoryEqualizerPosition> tvStreamingEqualizerAdjustment,
                                               bool supportsDistinguishingRemoteControlTypes = true)
        {
            AccessoryServiceAccessParameterIdentifiers = parameterIdentifiers
                .ThrowIfNull(nameof(parameterIdentifiers));

            _accessAddress = accessAddressPvp;
            _accessoryBleMacAddressInt = accessoryBleMacAddressPvpInt;
            _accessoryBleMacAddress = accessoryBleMacAddressPvp;
            _channelInfo = channelInfoPvp;
            _codecId = codecIdPvp;
            _deviceIndex = deviceIndexPvp;
            _productId = productIdPvp;
            _transportVersion = transportVersionPvp;
            AccessorySlotCount = accessorySlotCount;
            RemoteSlotCount = remoteSlotCount;
            // Only product id changes trigger a streaming rebuild, so a change to the MAC address
            // alone is not picked up until a product id changes.
            if (_productId != null) { foreach (var product in _productId) { product.ParameterValueChanged += UpdateListOfPairedStreamingDevices; } }
            _pairedDeviceTypesPvp = pairedDeviceTypesPvp;
            // Any change to the paired device types list rebuilds every remote slot.
            if (_pairedDeviceTypesPvp != null) { _pairedDeviceTypesPvp.ParameterValueChanged += UpdateListOfPairedRemoteDevices; }

            // The arrays start with null entries; the first rebuild replaces them with fully
            // populated arrays.
            _remoteAccessories = new IBluetoothRemoteAccessory[remoteSlotCount];
            _remoteAccessoriesCache = new IBluetoothRemoteAccessory[remoteSlotCount];

            _streamingAccessories = new IBluetoothStreamingAccessory[accessorySlotCount];
            _streamingAccessoriesCache = new IBluetoothStreamingAccessory[accessorySlotCount];

            PhoneEqualizerAdjustment = phoneEqualizerAdjustment;
            ApplePhoneCallStreamingEqualizerAdjustment = applePhoneCallStreamingEqualizerAdjustment;
            MiniRemoteMicStreamingEqualizerAdjustment = miniRemoteMicStreamingEqualizerAdjustment;
            NuanceStreamingEqualizerAdjustment = nuanceStreamingEqualizerAdjustment;
            RemoteMicStreamingEqualizerAdjustment = remoteMicStreamingEqualizerAdjustment;
            TvStreamingEqualizerAdjustment = tvStreamingEqualizerAdjustment;
            SupportsDistinguishingRemoteControlTypes = supportsDistinguishingRemoteControlTypes;
        }

        public event EventHandler<PairingStatusChangedEventArgs> StreamingAccessoryPairingStatusChanged;

        public void ClearAllStreamingAccessorySlotsPairingInfoData()
        {
            // This outer transaction encloses the inner one that each UnpairStreamingAccessorySlot
            // call opens, so the writes for all slots are grouped.
            using (_serializationTransactionFactory.BeginSerializationTransaction())
            {
                for (int i = 0; i < AccessorySlotCount; i++)
                {
                    UnpairStreamingAccessorySlot(i);
                }
            }
        }

        /// <summary>
        /// Overwrites every field of the slot with 255 and keeps each list's length; the product id
        /// write is the one this class listens to for rebuilds.
        /// </summary>
        public void UnpairStreamingAccessorySlot(int slotIndex)
        {
            using (_serializationTransactionFactory.BeginSerializationTransaction())
            {
                // Each Count is read before the assignment, so a four-value list becomes [255,
                // 255, 255, 255].
                _accessAddress[slotIndex].ParameterValue = Enumerable.Repeat(255, _accessAddress[slotIndex].ParameterValue.Count).ToList();
                _channelInfo[slotIndex].ParameterValue = Enumerable.Repeat(255, _channelInfo[slotIndex].ParameterValue.Count).ToList();
                ClearAccessoryBleMacAddress(slotIndex);
                // A first value of 255 maps back to StreamingAccessory.None when the slot is next
                // read.
                _productId[slotIndex].ParameterValue = Enumerable.Repeat(255, _productId[slotIndex].ParameterValue.Count).ToList();
                _transportVersion[slotIndex].ParameterValue = 255;
                _codecId[slotIndex].ParameterValue = 255;
            }
        }

        /// <summary>
        /// Reads through StreamingAccessories, so it can trigger the first build; passing None
        /// returns true whenever any slot is unpaired.
        /// </summary>
        public bool IsAccessoryPaired(StreamingAccessory accessory)
        {
            foreach (var accessorySlot in StreamingAccessories)
            {
                if (accessorySlot != null && accessorySlot.StreamingAccessory == accessory)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An index outside 0..AccessorySlotCount-1 throws from the array access; a null slot
        /// yields None.
        /// </summary>
        public StreamingAccessory GetPairedAccessoryForSlot(int slotIndex)
        {
            return StreamingAccessories[slotIndex] != null ? StreamingAccessories[slotIndex].StreamingAccessory : StreamingAccessory.None;
        }

        /// <summary>
        /// Compares cache and current by MAC address only and raises the streaming event for the
        /// first differing slot. A rebuild may already have raised the event for that slot.
        /// </summary>
        public bool CheckIfNewStreamingAccessoryPaired()
        {
            if (!_streamingDeviceListsInitialized) { return false; }

            int accessorySlotChanged = GetIndexOfUpdatedAccessorySlot(_streamingAccessoriesCache, _streamingAccessories, false);

            bool result = accessorySlotChanged != -1;

            if (result)
            {
                StreamingAccessoryPairingStatusChanged?.Invoke(this, new PairingStatusChangedEventArgs(accessorySlotChanged, _fittingConfigurationFeature.Side.Position));
            }

            return result;
        }

        /// <summary>
        /// With the replacement flag set, this also returns true when no address changed but every
        /// slot holds a kind other than None.
        /// </summary>
        public bool CheckIfStreamingAccessoryWasReplaced()
        {
            if (!_streamingDeviceListsInitialized) { return false; }

            int accessorySlotChanged = GetIndexOfUpdatedAccessorySlot(_streamingAccessoriesCache, _streamingAccessories, true);

            return accessorySlotChanged != -1;
        }

        public int AccessorySlotCount { get; }

        /// <summary>
        /// The first read builds both the cache and the current array from the providers, so they
        /// start equal.
        /// </summary>
        public IReadOnlyList<IBluetoothStreamingAccessory> StreamingAccessories
        {
            get
            {
                if (!_streamingDeviceListsInitialized)
                {
                    UpdateListOfPairedStreamingDevices(this, null);
                }

                return _streamingAccessories ?? (IReadOnlyList<IBluetoothStreamingAccessory>)new List<IBluetoothStreamingAccessory>();
            }
        }

        /// <summary>
        /// PhysicalAddress.Equals compares address bytes, so two freshly built but equal addresses
        /// do not count as a change.
        /// </summary>
        private int StreamingAccessorySlotThatChangedSinceLastPvpUpdate()
        {
            for (int i = 0; i < _streamingAccessories.Length; i++)
            {
                if (!_streamingAccessories[i].MacAddress.Equals(_streamingAccessoriesCache[i].MacAddress))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// The first call builds the cache from the providers, so no slot differs and no event is
        /// raised. Later calls move the old current array into the cache before a new one is built.
        /// </summary>
        private void UpdateListOfPairedStreamingDevices(object sender, ParameterValueChangedEventArgs args)
        {
            if (!_streamingDeviceListsInitialized)
            {
                PopulateStreamingAccessoriesFromPvps(ref _streamingAccessoriesCache);
            }
            else
            {
                // A reference move is enough because the populate step below allocates a new array
                // instead of overwriting this one.
                _streamingAccessoriesCache = _streamingAccessories;
            }

            PopulateStreamingAccessoriesFromPvps(ref _streamingAccessories);

            // Set before the comparison so that the lazy getter does not rebuild again.
            _streamingDeviceListsInitialized = true;

            int accessorySlotChanged = StreamingAccessorySlotThatChangedSinceLastPvpUpdate();

            // The event carries only the first changed slot; further changed slots in the same
            // rebuild are not reported.
            if (accessorySlotChanged != -1 && _streamingDeviceListsInitialized)
            {
                StreamingAccessoryPairingStatusChanged?.Invoke(this, new PairingStatusChangedEventArgs(accessorySlotChanged, _fittingConfigurationFeature.Side.Position));
            }
        }

        /// <summary>
        /// Replaces the referenced array with a new one, so a caller still holding the old array
        /// keeps the old snapshot.
        /// </summary>
        private void PopulateStreamingAccessoriesFromPvps(ref IBluetoothStreamingAccessory[] bluetoothStreamingAccessories)
        {
            bluetoothStreamingAccessories = new IBluetoothStreamingAccessory[AccessorySlotCount];

            for (int macAddressIndex = 0; macAddressIndex < AccessorySlotCount; macAddressIndex++)
            {
                bluetoothStreamingAccessories[macAddressIndex] = new TruLinkStreamingAccessory
                {
                    MacAddress = new PhysicalAddress(GetAccessoryBleMacAddress(macAddressIndex)),
                    StreamingAccessory = GetStreamingAccessoryFromParameterValue((byte)_productId[macAddressIndex].ParameterValue[0])
                };
            }
        }

        /// <summary>
        /// Returns the first slot whose address differs. With the replacement flag set and no
        /// difference, it returns 0 if all current slots are paired, and -1 otherwise.
        /// </summary>
        private static int GetIndexOfUpdatedAccessorySlot(IReadOnlyList<IBluetoothStreamingAccessory> previouslyPairedAccessories, IReadOnlyList<IBluetoothStreamingAccessory> currentlyPairedAccessories, bool shouldCheckForReplacement)
        {
            for (int macAddressIndex = 0; macAddressIndex < previouslyPairedAccessories.Count; macAddressIndex++)
            {
                if (!previouslyPairedAccessories[macAddressIndex].MacAddress.Equals(currentlyPairedAccessories[macAddressIndex].MacAddress))
                {
                    return macAddressIndex;
                }
            }

            if (shouldCheckForReplacement)
            {
                // Unknown counts as paired here, because only None is excluded.
                var areAllAccessories = currentlyPairedAccessories.All(x => x.StreamingAccessory != StreamingAccessory.None);

                if (areAllAccessories)
                {
                    return 0;
                }
            }

            return -1;
        }

        public IAdjustment<AccessoryEqualizerPosition> PhoneEqualizerAdjustment { get; }

        public IAdjustment<AccessoryEqualizerPosition> ApplePhoneCallStreamingEqualizerAdjustment { get; }

        public IAdjustment<AccessoryEqualizerPosition> MiniRemoteMicStreamingEqualizerAdjustment { get; }

        public IAdjustment<AccessoryEqualizerPosition> NuanceStreamingEqualizerAdjustment { get; }

        public IAdjustment<AccessoryEqualizerPosition> RemoteMicStreamingEqualizerAdjustment { get; }

        public IAdjustment<AccessoryEqualizerPosition> TvStreamingEqualizerAdjustment { get; }

        public bool IsNuanceTableMicPaired
        {
            get
            {
                foreach (var accessory in StreamingAccessories)
                {
                    if (accessory?.StreamingAccessory == StreamingAccessory.NuanceTableMic) { return true; }
                }

                return false;
            }
        }

        /// <summary>
        /// Only the five listed codes are recognized; for example 0 or 7 returns Unknown.
        /// </summary>
        private static StreamingAccessory GetStreamingAccessoryFromParameterValue(byte parameterValue)
        {
            switch (parameterValue)
            {
                case TvsPairedParameterValueCh0: return StreamingAccessory.TVStreamer;
                case MfaPairedParameterValueCh0: return StreamingAccessory.MultiFunctionAccessory;
                case MiniRemoteMicPairedParameterValueCh0: return StreamingAccessory.MiniRemoteMic;
                case NuancePairedParameterValue: return StreamingAccessory.NuanceTableMic;
                case UnpairedParameterValueCh1: return StreamingAccessory.None;
                default: return StreamingAccessory.Unknown;
            }
        }

        public event EventHandler<PairingStatusChangedEventArgs> RemotePairingStatusChanged;

        public bool SupportsDistinguishingRemoteControlTypes { get; }

        /// <summary>
        /// Mirrors GetPairedAccessoryForSlot: a null slot gives None and an out-of-range index
        /// throws.
        /// </summary>
        public BluetoothRemoteAccessory GetPairedRemoteForSlot(int slotIndex)
        {
            return RemoteAccessories[slotIndex] != null ? RemoteAccessories[slotIndex].BluetoothRemoteAccessory : BluetoothRemoteAccessory.None;
        }

        /// <summary>
        /// Compares remote kinds rather than addresses and raises the remote event for the first
        /// slot whose kind differs.
        /// </summary>
        public bool CheckIfNewRemoteControlPaired()
        {
            if (!_remoteDeviceListsInitialized) { return false; }

            int accessorySlotChanged = GetIndexOfUpdatedRemoteControlSlot(_remoteAccessoriesCache, _remoteAccessories, false);

            bool result = accessorySlotChanged != -1;

            if (result)
            {
                RemotePairingStatusChanged?.Invoke(this, new PairingStatusChangedEventArgs(accessorySlotChanged, _fittingConfigurationFeature.Side.Position));
            }

            return result;
        }

        /// <summary>
        /// With the replacement flag set and no kind changed, this returns true if any slot holds a
        /// remote control kind.
        /// </summary>
        public bool CheckIfRemoteControlWasReplaced()
        {
            if (!_remoteDeviceListsInitialized) { return false; }
            int accessorySlotChanged = GetIndexOfUpdatedRemoteControlSlot(_remoteAccessoriesCache, _remoteAccessories, true);

            return accessorySlotChanged != -1;
        }

        /// <summary>
        /// Reading RemoteAccessories may trigger the first remote build.
        /// </summary>
        public bool IsRemoteControlPaired => RemoteAccessories.Any(acc => IsABluetoothRemoteControl(acc));

        private bool IsABluetoothRemoteControl(IBluetoothRemoteAccessory accessory)
        {
            // A null accessory gives a null switch value, which matches no case and returns false.
            switch (accessory?.BluetoothRemoteAccessory)
            {
                case BluetoothRemoteAccessory.RemoteControl:
                case BluetoothRemoteAccessory.GalaxyRemoteControl:
                    return true;
            }
            return false;
        }

        public int RemoteSlotCount { get; }

        public IReadOnlyList<IBluetoothRemoteAccessory> RemoteAccessories
        {
            get
            {
                if (!_remoteDeviceListsInitialized)
                {
                    UpdateListOfPairedRemoteDevices(this, null);
                }

                return _remoteAccessories ?? (IReadOnlyList<IBluetoothRemoteAccessory>)new List<IBluetoothRemoteAccessory>();
            }
        }

        /// <summary>
        /// Remote slots carry no address, so a change is detected only as a different parsed kind.
        /// </summary>
        private int RemoteAccessorySlotThatChangedSinceLastPvpUpdate()
        {
            for (int i = 0; i < _remoteAccessories.Length; i++)
            {
                if (!_remoteAccessories[i].BluetoothRemoteAccessory.Equals(_remoteAccessoriesCache[i].BluetoothRemoteAccessory))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Follows the same first-build and cache-rotation steps as the streaming update, applied
        /// to the remote arrays.
        /// </summary>
        private void UpdateListOfPairedRemoteDevices(object sender, ParameterValueChangedEventArgs args)
        {
            if (!_remoteDeviceListsInitialized)
            {
                PopulateRemoteAccessoriesFromPvps(ref _remoteAccessoriesCache);
            }
            else
            {
                _remoteAccessoriesCache = _remoteAccessories;
            }

            PopulateRemoteAccessoriesFromPvps(ref _remoteAccessories);
            _remoteDeviceListsInitialized = true;

            int accessorySlotChanged = RemoteAccessorySlotThatChangedSinceLastPvpUpdate();

            if (accessorySlotChanged != -1 && _remoteDeviceListsInitialized)
            {
                RemotePairingStatusChanged?.Invoke(this, new PairingStatusChangedEventArgs(accessorySlotChanged, _fittingConfigurationFeature.Side.Position));
            }
        }

        /// <summary>
        /// The string list must have at least RemoteSlotCount entries; a missing provider or a
        /// short list throws here.
        /// </summary>
        private void PopulateRemoteAccessoriesFromPvps(ref IBluetoothRemoteAccessory[] remoteAccessories)
        {
            remoteAccessories = new IBluetoothRemoteAccessory[RemoteSlotCount];

            for (var macAddressIndex = 0; macAddressIndex < RemoteSlotCount; macAddressIndex++)
            {
                remoteAccessories[macAddressIndex] = new TrulinkRemoteAccessory
                {
                    BluetoothRemoteAccessory = GetRemoteAccessoryFromParameterValue(_pairedDeviceTypesPvp.ParameterValue[macAddressIndex])
                };
            }
        }

        /// <summary>
        /// Both loops run over the count of the previous list and index the current list at the
        /// same positions, so the two lists are expected to have the same length.
        /// </summary>
        private static int GetIndexOfUpdatedRemoteControlSlot(IReadOnlyList<IBluetoothRemoteAccessory> previouslyPairedRemotes, IReadOnlyList<IBluetoothRemoteAccessory> currentlyPairedRemotes, bool shouldCheckForReplacement)
        {
            for (int macAddressIndex = 0; macAddressIndex < previouslyPairedRemotes.Count; macAddressIndex++)
            {
                BluetoothRemoteAccessory pvpAccessory = previouslyPairedRemotes[macAddressIndex].BluetoothRemoteAccessory;

                if (!pvpAccessory.Equals(currentlyPairedRemotes[macAddressIndex].BluetoothRemoteAccessory))
                {
                    return macAddressIndex;
                }
            }

            if (shouldCheckForReplacement)
            {
                // The replacement pass returns the first slot holding RemoteControl or
                // GalaxyRemoteControl; for kinds [None, GalaxyRemoteControl] it returns 1.
                for (int macAddressIndex = 0; macAddressIndex < previouslyPairedRemotes.Count; macAddressIndex++)
                {
                    BluetoothRemoteAccessory pvpAccessory = currentlyPairedRemotes[macAddressIndex].BluetoothRemoteAccessory;
                    if (pvpAccessory == BluetoothRemoteAccessory.RemoteControl || pvpAccessory == BluetoothRemoteAccessory.GalaxyRemoteControl)
                    {
                        return macAddressIndex;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// The parse is case-sensitive, and Enum.TryParse also accepts numeric strings, so a digit
        /// string yields that numeric enum value even if it is not a named member.
        /// </summary>
        private static BluetoothRemoteAccessory GetRemoteAccessoryFromParameterValue(string parameterValue)
        {
            BluetoothRemoteAccessory remoteAccessory;

            // Null and empty strings skip the parse and map to Unknown.
            if (!string.IsNullOrEmpty(parameterValue) &&
                Enum.TryParse(parameterValue, out remoteAccessory))
            {
                return remoteAccessory;
            }

            return BluetoothRemoteAccessory.Unknown;
        }

        /// <summary>
        /// Clears whichever MAC address form the slot uses: the byte list if its providers exist,
        /// otherwise the int list, filling it with 255 at the same length.
        /// </summary>
        private void ClearAccessoryBleMacAddress(int slotIndex)
        {
            if (_accessoryBleMacAddress != null)
            {
                _accessoryBleMacAddress[slotIndex].ParameterValue = Enumerable.Repeat(byte.MaxValue, _accessoryBleMacAddress[slotIndex].ParameterValue.Count).ToList();
            }
            else
            {
                _accessoryBleMacAddressInt[slotIndex].ParameterValue = Enumerable.Repeat(255, _accessoryBleMacAddressInt[slotIndex].ParameterValue.Count).ToList();
            }
        }

        /// <summary>
        /// Six int values become six bytes, with each value truncated to its low byte, and the
        /// result feeds a PhysicalAddress.
        /// </summary>
        private byte[] GetAccessoryBleMacAddress(int slotIndex)
        {
            if (_accessoryBleMacAddress == null)
            {
                return _accessoryBleMacAddressInt[slotIndex].ParameterValue.Select(i => (byte)i).ToArray(); // Can't just cast a list of ints to bytes
            }

            return _accessoryBleMacAddress[slotIndex].ParameterValue.ToArray();
        }

        /// <summary>
        /// Only the phone and Apple phone call equalizers are linked to the other side; the other
        /// four adjustments stay independent.
        /// </summary>
        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            if (_otherSide?.PhoneEqualizerAdjustment != null)
            {
                // The mirror rule is skipped during deserialization and when the affected
                // adjustment is disabled. If this side's adjustment is null, the ?. call yields
                // null, and that null is added to the list.
                _binauralDependencies.Add(PhoneEqualizerAdjustment?.DependsOn(_otherSide.PhoneEqualizerAdjustment, MirrorPositionRule<AccessoryEqualizerPosition>.Common.IgnoreWhenDeserializing().IgnoreWhenAffectedAdjustmentDisabled()));
            }

            if (_otherSide?.ApplePhoneCallStreamingEqualizerAdjustment != null)
            {
                _binauralDependencies.Add(ApplePhoneCallStreamingEqualizerAdjustment?.DependsOn(_otherSide.ApplePhoneCallStreamingEqualizerAdjustment, MirrorPositionRule<AccessoryEqualizerPosition>.Common.IgnoreWhenDeserializing().IgnoreWhenAffectedAdjustmentDisabled()));
            }
        }

        /// <summary>
        /// Disposing and then clearing lets a later resolution add fresh links without holding
        /// stale ones; the ?. skips null entries added above.
        /// </summary>
        void IBinauralDependencyResolutionListener.OnBinauralDisconnectReferences()
        {
            foreach (var dependency in _binauralDependencies)
            {
                dependency?.Dispose();
            }

            _binauralDependencies.Clear();
        }

        /// <summary>
        /// Nothing is needed on single-side resolution, because the injected fields are used
        /// lazily.
        /// </summary>
        void IDependencyResolutionListener.OnDependenciesResolved()
        {
        }

        /// <summary>
        /// Returns the list given to the constructor, which is the only constructor argument passed
        /// through ThrowIfNull.
        /// </summary>
        public IReadOnlyList<ParameterIdentifier> AccessoryServiceAccessParameterIdentifiers { get; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation
{
    /// <summary>
    /// Provides the slot-based BLE accessory pairing information that is stored in the hearing aid parameters.
    /// </summary>
    public class LegacyBleAccessoriesSubFeature : IBleAccessoriesSubFeature, IBleAccessoriesSubFeatureServiceAccess
    {
        [NeedsDependency]
        private readonly ISerializationTransactionFactory _serializationTransactionFactory;
        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>
        /// Set by the first streaming list build and never cleared afterwards.
        /// </summary>
        private bool _streamingDeviceListsInitialized;

        private IBluetoothStreamingAccessory[] _streamingAccessories;
        private IBluetoothStreamingAccessory[] _streamingAccessoriesCache;

        /// <summary>
        /// Codes in parameter evalues for what device type is connected to the slot
        /// </summary>
        public const byte TvsPairedParameterValueCh0 = 1;
        public const byte MfaPairedParameterValueCh0 = 2;
        public const int MiniRemoteMicPairedParameterValueCh0 = 3;
        /// <summary>
        /// 255 is the unpaired filler written to every byte of a cleared slot. It is also read back
        /// as None.
        /// </summary>
        public const byte UnpairedParameterValueCh1 = 255;
        public const int NuancePairedParameterValue = 4;

        /// <summary>
        /// Set by the first remote list build and never cleared afterwards.
        /// </summary>
        private bool _remoteDeviceListsInitialized;

        private IBluetoothRemoteAccessory[] _remoteAccessories;
        private IBluetoothRemoteAccessory[] _remoteAccessoriesCache;

        public const byte RemoteControlParameterValue = 1;
        /// <summary>
        /// 255 in the remote type parameter marks an empty remote slot.
        /// </summary>
        public const byte RemoteControlUnpairedParameterValue = 255;

        private readonly IParameterValueProvider<List<byte>> _pairedDeviceTypesPvp;
        private readonly IReadOnlyList<IParameterValueProvider<List<byte>>> _accessAddress;
        private readonly IReadOnlyList<IParameterValueProvider<List<byte>>> _accessoryBleMacAddress;
        private readonly IReadOnlyList<IParameterValueProvider<List<byte>>> _channelInfo;
        private readonly IReadOnlyList<IParameterValueProvider<byte>> _codecId;
        private readonly IReadOnlyList<IParameterValueProvider<byte>> _deviceIndex;
        private readonly IReadOnlyList<IParameterValueProvider<List<byte>>> _productId;
        private readonly IReadOnlyList<IParameterValueProvider<List<byte>>> _reserved;
        private readonly IReadOnlyList<IParameterValueProvider<byte>> _transportVersion;

        /// <summary>
        /// Null-conditional access lets ToString run even when no fitting configuration or side is
        /// set.
        /// </summary>
        private string thisSide => _fittingConfigurationFeature?.Side?.Position?.Name;

        public override string ToString()
        {
            var remotes = string.Join(" | ", _remoteAccessories.Select(x => x?.BluetoothRemoteAccessory));
            var streamers = string.Join(" | ", _streamingAccessories.Select(x => x?.StreamingAccessory));
            // The side name is padded to 5 characters so that left and right lines line up in
            // logs.
            return FormattableString.Invariant($"{thisSide,5} Side Slot-Based BLE Accessories = [Remotes: {remotes}] [Streamers: {streamers}]");
        }

        /// <summary>
        /// Gets whether or not we support distinguishing, labeling, and reading/writing to the specific types of remote controls and
        /// remote microphones that are installed at the person's home.  This is necessary because the HPC models do NOT identify what
        /// type of remote is installed, and what you need is for the LSA models in that they do report the specific model number that
        /// the device is pair it.
        /// </summary>
        public bool SupportsDistinguishingRemoteControlTypes => false;

        /// <summary>
        /// Only include the remote slot count because there is no info to indicate which accessory is being used in the provider system
        /// parameters.
        /// </summary>
        public LegacyBleAccessoriesSubFeature(int accessorySlotCount,
                                              int remoteSlotCount,
                                              IReadOnlyList<IParameterValueProvider<List<byte>>> accessAddressPvp,
                                              IReadOnlyList<IParameterValueProvider<List<byte>>> accessoryBleMacAddressPvp,
                                              IReadOnlyList<IParameterValueProvider<List<byte>>> channelInfoPvp,
                                              IReadOnlyList<IParameterValueProvider<byte>> codecIdPvp,
                                              IReadOnlyList<IParameterValueProvider<byte>> deviceIndexPvp,
                                              IReadOnlyList<IParameterValueProvider<List<byte>>> productIdPvp,
                                              IReadOnlyList<IParameterValueProvider<List<byte>>> reservedPvp,
                                              IReadOnlyList<IParameterValueProvider<byte>> transportVersionPvp,
                                              IParameterValueProvider<List<byte>> pairedDeviceTypesPvp,
                                              List<ParameterIdentifier> parameterIdentifiers)
        {
            //Check params
            AccessoryServiceAccessParameterIdentifiers = parameterIdentifiers.ThrowIfNull(nameof(parameterIdentifiers));
            // Every per-slot list is indexed by slot number, so each must have at least
            // AccessorySlotCount entries.
            _accessAddress = accessAddressPvp.ThrowIfNull(nameof(accessAddressPvp));
            _accessoryBleMacAddress = accessoryBleMacAddressPvp.ThrowIfNull(nameof(accessoryBleMacAddressPvp));
            _channelInfo = channelInfoPvp.ThrowIfNull(nameof(channelInfoPvp));
            _codecId = codecIdPvp.ThrowIfNull(nameof(codecIdPvp));
            _deviceIndex = deviceIndexPvp.ThrowIfNull(nameof(deviceIndexPvp));
            _productId = productIdPvp.ThrowIfNull(nameof(productIdPvp));
            _reserved = reservedPvp.ThrowIfNull(nameof(reservedPvp));
            _transportVersion = transportVersionPvp.ThrowIfNull(nameof(transportVersionPvp));

            // These counts size all the arrays built below and bound every slot loop, so they must
            // match the lengths of the parameter lists passed in.
            AccessorySlotCount = accessorySlotCount;
            RemoteSlotCount = remoteSlotCount;

            foreach (var pvp in _productId)
            {
                // A refresh runs only when a product id parameter changes. A slot whose MAC
                // address parameter changes while its product id stays the same is not re-read
                // until some product id changes.
                pvp.ParameterValueChanged += UpdateListOfPairedStreamingDevices;
            }

            _pairedDeviceTypesPvp = pairedDeviceTypesPvp.ThrowIfNull(nameof(pairedDeviceTypesPvp));
            // All remote slots share one parameter, so any change to it rebuilds every remote
            // slot.
            _pairedDeviceTypesPvp.ParameterValueChanged += UpdateListOfPairedRemoteDevices;

            // These arrays are only placeholders of the right length. Each update replaces them
            // with newly built arrays.
            _remoteAccessories = new IBluetoothRemoteAccessory[remoteSlotCount];
            _remoteAccessoriesCache = new IBluetoothRemoteAccessory[remoteSlotCount];
            _streamingAccessories = new IBluetoothStreamingAccessory[accessorySlotCount];
            _streamingAccessoriesCache = new IBluetoothStreamingAccessory[accessorySlotCount];
        }

#region AccessoryPairingInfo

        public event EventHandler<PairingStatusChangedEventArgs> StreamingAccessoryPairingStatusChanged;

        public void ClearAllStreamingAccessorySlotsPairingInfoData()
        {
            // One outer transaction wraps every slot, so clearing all slots is committed as a
            // single unit instead of once per slot.
            using (_serializationTransactionFactory.BeginSerializationTransaction())
            {
                for (var i = 0; i < AccessorySlotCount; i++)
                {
                    UnpairStreamingAccessorySlot(i);
                }
            }
        }

        public void UnpairStreamingAccessorySlot(int slotIndex)
        {
            // This also works when called on its own. Inside
            // ClearAllStreamingAccessorySlotsPairingInfoData it opens a nested transaction under
            // the outer one.
            using (_serializationTransactionFactory.BeginSerializationTransaction())
            {
                // Each field is overwritten with 255 bytes at its current length, so a parameter
                // of 6 bytes becomes six times 255. The parameter sizes never change. Each write
                // can fire ParameterValueChanged, and product id writes trigger a streaming list
                // refresh.
                _accessAddress[slotIndex].ParameterValue = Enumerable.Repeat(UnpairedParameterValueCh1, _accessAddress[slotIndex].ParameterValue.Count).ToList();
                _channelInfo[slotIndex].ParameterValue = Enumerable.Repeat(UnpairedParameterValueCh1, _channelInfo[slotIndex].ParameterValue.Count).ToList();
                _accessoryBleMacAddress[slotIndex].ParameterValue = Enumerable.Repeat(UnpairedParameterValueCh1, _accessoryBleMacAddress[slotIndex].ParameterValue.Count).ToList();

                _productId[slotIndex].ParameterValue = Enumerable.Repeat(UnpairedParameterValueCh1, _productId[slotIndex].ParameterValue.Count).ToList();
                _reserved[slotIndex].ParameterValue = Enumerable.Repeat(UnpairedParameterValueCh1, _reserved[slotIndex].ParameterValue.Count).ToList();
                _transportVersion[slotIndex].ParameterValue = UnpairedParameterValueCh1;
                _deviceIndex[slotIndex].ParameterValue = UnpairedParameterValueCh1;
                _codecId[slotIndex].ParameterValue = UnpairedParameterValueCh1;
            }
        }

        public bool IsAccessoryPaired(StreamingAccessory accessory)
        {
            // Reading StreamingAccessories here may build the lists on first use.
            foreach (var bluetoothStreamingAccessory in StreamingAccessories)
            {
                if (bluetoothStreamingAccessory?.StreamingAccessory == accessory)
                {
                    return true;
                }
            }
            return false;
        }

        public StreamingAccessory GetPairedAccessoryForSlot(int slotIndex)
        {
            // Going through StreamingAccessories forces the lazy build, so a paired slot is not
            // read from an unbuilt array.
            if (StreamingAccessories[slotIndex] == null) return StreamingAccessory.None;

            return StreamingAccessories[slotIndex].StreamingAccessory;
        }

        public bool CheckIfNewStreamingAccessoryPaired()
        {
            // Before the first build there is no previous snapshot to compare against, so no
            // pairing is reported.
            if (!_streamingDeviceListsInitialized)
            {
                return false;
            }

            var index = GetIndexOfUpdatedAccessorySlot(_streamingAccessoriesCache, _streamingAccessories, false);
            var newDeviceWasPaired = index != -1;
            if (newDeviceWasPaired)
            {
                // Side.Position is read without null checks here, unlike thisSide, so a fitting
                // configuration with a side must be present when a change is found.
                StreamingAccessoryPairingStatusChanged?.Invoke(this, new PairingStatusChangedEventArgs(index, _fittingConfigurationFeature.Side.Position));
            }
            return newDeviceWasPaired;
        }

        public bool CheckIfStreamingAccessoryWasReplaced()
        {
            if (!_streamingDeviceListsInitialized)
            {
                return false;
            }

            return GetIndexOfUpdatedAccessorySlot(_streamingAccessoriesCache, _streamingAccessories, true) != -1;
        }

        public int AccessorySlotCount { get; }

        public IReadOnlyList<IBluetoothStreamingAccessory> StreamingAccessories
        {
            get
            {
                if (!_streamingDeviceListsInitialized)
                {
                    // The first read builds both lists lazily from the current parameter values,
                    // with this as the sender and no event args.
                    UpdateListOfPairedStreamingDevices(this, null);
                }

                return _streamingAccessories ?? Array.Empty<IBluetoothStreamingAccessory>();
            }
        }

        private int StreamingAccessorySlotThatChangedSinceLastPvpUpdate()
        {
            for (var i = 0; i < _streamingAccessories.Length; i++)
            {
                // Slots are matched by index, so the cache and the current array must have the
                // same length. Both are built with AccessorySlotCount entries.
                if (!_streamingAccessories[i].MacAddress.Equals(_streamingAccessoriesCache[i].MacAddress))
                {
                    return i;
                }
            }
            return -1;
        }

        private void UpdateListOfPairedStreamingDevices(object sender, ParameterValueChangedEventArgs args)
        {
            if (!_streamingDeviceListsInitialized)
            {
                // On the first update the cache is filled from the same parameter values as the
                // current list, so both start out equal. The first read never reports a slot as
                // changed.
                PopulateStreamingAccessoriesFromPvps(ref _streamingAccessoriesCache);
            }
            else
            {
                // Hand the current array over to the cache by reference. This is safe only because
                // the next line builds a brand-new array for _streamingAccessories, so the cache
                // keeps the previous snapshot. If that populate step ever filled the existing
                // array in place, the cache and the current list would be the same object and no
                // change could be seen.
                _streamingAccessoriesCache = _streamingAccessories;
            }
            PopulateStreamingAccessoriesFromPvps(ref _streamingAccessories);
            _streamingDeviceListsInitialized = true;

            var slotWithReplacedAccessory = StreamingAccessorySlotThatChangedSinceLastPvpUpdate();
            if (slotWithReplacedAccessory != -1 && _streamingDeviceListsInitialized)
            {
                StreamingAccessoryPairingStatusChanged?.Invoke(this, new PairingStatusChangedEventArgs(slotWithReplacedAccessory, _fittingConfigurationFeature.Side.Position));
            }
        }

        private void PopulateStreamingAccessoriesFromPvps(ref IBluetoothStreamingAccessory[] bluetoothStreamingAccessories)
        {
            bluetoothStreamingAccessories = new IBluetoothStreamingAccessory[AccessorySlotCount];
            for (int i = 0; i < AccessorySlotCount; i++)
            {
                bluetoothStreamingAccessories[i] = new TruLinkStreamingAccessory()
                {
                    MacAddress = new PhysicalAddress(_accessoryBleMacAddress[i].ParameterValue.ToArray()),
#pragma warning disable 618
                    StreamingAccessory = GetStreamingAccessoryFromParameterValue(_productId[i].ParameterValue[0])
#pragma warning restore 618
                };
            }
        }

        private static int GetIndexOfUpdatedAccessorySlot(IReadOnlyList<IBluetoothStreamingAccessory> previouslyPairedAccessories,
                                                          IReadOnlyList<IBluetoothStreamingAccessory> currentlyPairedAccessories,
                                                          bool shouldCheckForReplacement)
        {
            for (var slot = 0; slot < previouslyPairedAccessories.Count; slot++)
            {
                // Slots are compared by MAC address only. A slot that keeps the same MAC address
                // but reports a different product id counts as unchanged. The first differing slot
                // wins, so with two changes only the lower index is returned.
                if (!previouslyPairedAccessories[slot].MacAddress.Equals(currentlyPairedAccessories[slot].MacAddress))
                {
                    return slot;
                }
            }

            // With shouldCheckForReplacement set, index 0 is returned when every slot holds
            // something other than None, even if no MAC address changed.
            if (shouldCheckForReplacement)
            {
                if (currentlyPairedAccessories.All(x => x.StreamingAccessory != StreamingAccessory.None))
                {
                    return 0;
                }
            }

            return -1;
        }

#endregion AccessoryPairingInfo

#region Phone Info

        /// <summary>
        /// Gets an equalizer profile editor that handles just the EQ for phone coming in the MFA
        /// This does not apply to loading EQ profiles, nor does it apply to the spare bands.
        /// </summary>
        public IAdjustment<AccessoryEqualizerPosition> PhoneEqualizerAdjustment => null;

        /// <summary>
        /// Gets an in-app equalizer exclusively for phone call
        /// </summary>
        public IAdjustment<AccessoryEqualizerPosition> ApplePhoneCallStreamingEqualizerAdjustment => null;

#endregion

#region Remote Control Info

        /// <summary>
        /// Gets an equalizer profile editor that handles just the EQ for media stream from the Mini-remote mic
        /// This does not apply to loading EQ profiles, nor does it apply to the spare bands.
        /// </summary>
        public IAdjustment<AccessoryEqualizerPosition> MiniRemoteMicStreamingEqualizerAdjustment => null;

        /// <summary>
        /// Gets an equalizer profile editor that handles just the EQ for media stream from the Nuance Table-Mic
        /// This does not apply to loading EQ profiles, nor does it apply to the spare bands.
        /// </summary>
        public IAdjustment<AccessoryEqualizerPosition> NuanceStreamingEqualizerAdjustment => null;

        /// <summary>
        /// Gets an equalizer profile editor that handles just the EQ for media stream from the Remote-Mic
        /// This does not apply to loading EQ profiles, nor does it apply to the spare bands.
        /// </summary>
        public IAdjustment<AccessoryEqualizerPosition> RemoteMicStreamingEqualizerAdjustment => null;

        /// <summary>
        /// Gets an equalizer profile editor that handles just the EQ for media stream from the TV
        /// This does not apply to loading EQ profiles, nor does it apply to the spare bands.
        /// </summary>
        /// <remarks>
        /// We need to provide this Eq editing in terms of TV volume and Media volume exclusively
        /// so that we can adjust it from it's own set of real estate.
        /// </remarks>
        public IAdjustment<AccessoryEqualizerPosition> TvStreamingEqualizerAdjustment => null;

        /// <summary>
        /// Returns true if the Nuance Table-Mic is paired with the hearing aid.
        /// </summary>
        /// <remarks>
        /// This property exists to support LSA side effects in the PAL that are necessary because the Nuance needs to be able to push audio to the
        /// aid without having an associate MFA so this needs to force the listening profile to media only if the Nuance is paired and the LSA is put
        /// into normal operational mode (not pairing mode).
        /// </remarks>
        public bool IsNuanceTableMicPaired
        {
            get
            {
                foreach (var bluetoothStreamingAccessory in StreamingAccessories)
                {
                    if (bluetoothStreamingAccessory?.StreamingAccessory == StreamingAccessory.NuanceTableMic)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        #endregion

#region Shared

        private static StreamingAccessory GetStreamingAccessoryFromParameterValue(byte parameterValue)
        {
            switch (parameterValue)
            {
                // MiniRemoteMic and Nuance constants are int, but as constant values that fit a
                // byte they are valid case labels here.
                case MfaPairedParameterValueCh0:
                    return StreamingAccessory.MultiFunctionAccessory;
                case TvsPairedParameterValueCh0:
                    return StreamingAccessory.TVStreamer;
                case MiniRemoteMicPairedParameterValueCh0:
                    return StreamingAccessory.MiniRemoteMic;
                case NuancePairedParameterValue:
                    return StreamingAccessory.NuanceTableMic;
            }

            // 255 is tested after the switch. Any code that is neither a known accessory nor 255
            // maps to Unknown, not None.
            if (parameterValue == UnpairedParameterValueCh1)
                return StreamingAccessory.None;

            return StreamingAccessory.Unknown;
        }

#endregion

#region Remote Accessory Pairing Info

        /// <summary>
        /// Fires when the remote status in a slot changed (does not fire just because someone checks a getter)
        /// The event data provides that index at which the change occurred.
        /// </summary>
        public event EventHandler<PairingStatusChangedEventArgs> RemotePairingStatusChanged;

        /// <summary>
        /// Get the name of the remote paired in a given slot.
        /// </summary>
        public BluetoothRemoteAccessory GetPairedRemoteForSlot(int slotIndex)
        {
            // Going through RemoteAccessories forces the lazy build, so, like the streaming
            // lookup, this never sees an unbuilt array.
            if (RemoteAccessories[slotIndex] == null) return BluetoothRemoteAccessory.None;

            return RemoteAccessories[slotIndex].BluetoothRemoteAccessory;
        }

        /// <summary>
        /// Returns whether a remote slot changed since the last update.
        /// Raises RemotePairingStatusChanged with the index of the changed slot if so.
        /// </summary>
        public bool CheckIfNewRemoteControlPaired()
        {
            if (!_remoteDeviceListsInitialized)
            {
                return false;
            }

            var index = GetIndexOfUpdatedRemoteControlSlot(_remoteAccessoriesCache, _remoteAccessories, false);
            var newDeviceWasPaired = index != -1;
            if (newDeviceWasPaired)
            {
                RemotePairingStatusChanged?.Invoke(this, new PairingStatusChangedEventArgs(index, _fittingConfigurationFeature.Side.Position));
            }
            return newDeviceWasPaired;
        }

        /// <summary>
        /// Returns whether a remote slot changed since the last update or a remote control is paired in any slot.
        /// </summary>
        public bool CheckIfRemoteControlWasReplaced()
        {
            // Before the first build there is no previous snapshot to compare against, so this
            // reports nothing.
            if (!_remoteDeviceListsInitialized)
            {
                return false;
            }

            return GetIndexOfUpdatedRemoteControlSlot(_remoteAccessoriesCache, _remoteAccessories, true) != -1;
        }

    #endregion

#region Remote Control Pairing Info

        /// <inheritdoc />
        public bool IsRemoteControlPaired
        {
            get
            {
                foreach (var bluetoothRemoteAccessory in RemoteAccessories)
                {
                    if (bluetoothRemoteAccessory?.BluetoothRemoteAccessory == BluetoothRemoteAccessory.RemoteControl)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <inheritdoc />
        public int RemoteSlotCount { get; }

        /// <inheritdoc />
        public IReadOnlyList<IBluetoothRemoteAccessory> RemoteAccessories
        {
            get
            {
                // Lazy first build. Any getter that goes through RemoteAccessories may therefore
                // fire RemotePairingStatusChanged on a later update, but never on this first
                // build.
                if (!_remoteDeviceListsInitialized)
                {
                    UpdateListOfPairedRemoteDevices(this, null);
                }

                return _remoteAccessories ?? Array.Empty<IBluetoothRemoteAccessory>();
            }
        }

        private int RemoteAccessorySlotThatChangedSinceLastPvpUpdate()
        {
            // Both arrays are built with RemoteSlotCount entries, so indexing the cache by i stays
            // in range.
            for (var i = 0; i < _remoteAccessories.Length; i++)
            {
                if (!_remoteAccessories[i].BluetoothRemoteAccessory.Equals(_remoteAccessoriesCache[i].BluetoothRemoteAccessory))
                {
                    return i;
                }
            }
            return -1;
        }

        private void UpdateListOfPairedRemoteDevices(object sender, ParameterValueChangedEventArgs args)
        {
            if (!_remoteDeviceListsInitialized)
            {
                // On the first update the cache and the current list are read from the same
                // values, so the first read raises no RemotePairingStatusChanged event.
                PopulateRemoteAccessoriesFromPvps(ref _remoteAccessoriesCache);
            }
            else
            {
                // Same hand-over as for streamers. The cache keeps the old array only because the
                // populate step below always allocates a new one.
                _remoteAccessoriesCache = _remoteAccessories;
            }
            PopulateRemoteAccessoriesFromPvps(ref _remoteAccessories);
            _remoteDeviceListsInitialized = true;

            var slotWithReplacedAccessory = RemoteAccessorySlotThatChangedSinceLastPvpUpdate();
            if (slotWithReplacedAccessory != -1 && _remoteDeviceListsInitialized)
            {
                RemotePairingStatusChanged?.Invoke(this, new PairingStatusChangedEventArgs(slotWithReplacedAccessory, _fittingConfigurationFeature.Side.Position));
            }
        }

        private void PopulateRemoteAccessoriesFromPvps(ref IBluetoothRemoteAccessory[] remoteAccessories)
        {
            //NOTE: we only use the _pairedDeviceTypesPvp, this is the only one with info
            //parameter evalues for what device type is connected to the slot.  The reset of
            //the info in the array is only here for symmetry.
            remoteAccessories = new IBluetoothRemoteAccessory[RemoteSlotCount];
            for (var i = 0; i < RemoteSlotCount; i++)
            {
                remoteAccessories[i] = new TrulinkRemoteAccessory
                {
                    BluetoothRemoteAccessory = GetRemoteAccessoryFromParameterValue(_pairedDeviceTypesPvp.ParameterValue[i]),
                };
            }
        }

        private static int GetIndexOfUpdatedRemoteControlSlot(IReadOnlyList<IBluetoothRemoteAccessory> previouslyPairedRemotes,
                                                              IReadOnlyList<IBluetoothRemoteAccessory> currentlyPairedRemotes,
                                                              bool shouldCheckForReplacement)
        {
            for (var slot = 0; slot < previouslyPairedRemotes.Count; slot++)
            {
                // Remote slots are compared by accessory type, because the remote parameter holds
                // only a type code per slot and no address.
                if (!previouslyPairedRemotes[slot].BluetoothRemoteAccessory.Equals(currentlyPairedRemotes[slot].BluetoothRemoteAccessory))
                {
                    return slot;
                }
            }

            if (shouldCheckForReplacement)
            {
                // With shouldCheckForReplacement set, this returns the first slot holding a
                // RemoteControl even when nothing changed. CheckIfRemoteControlWasReplaced is
                // therefore true whenever any remote control is paired.
                for (var slot = 0; slot < previouslyPairedRemotes.Count; slot++)
                {
                    if (currentlyPairedRemotes[slot].BluetoothRemoteAccessory == BluetoothRemoteAccessory.RemoteControl)
                    {
                        return slot;
                    }
                }
            }

            return -1;
        }

        private static BluetoothRemoteAccessory GetRemoteAccessoryFromParameterValue(byte parameterValue)
        {
            switch (parameterValue)
            {
                case RemoteControlParameterValue:
                    return BluetoothRemoteAccessory.RemoteControl;
                // 255 marks an empty remote slot. Every code other than 1 and 255 maps to Unknown.
                case RemoteControlUnpairedParameterValue:
                    return BluetoothRemoteAccessory.None;
                default:
                    return BluetoothRemoteAccessory.Unknown;
            }
        }
#endregion
        /// <summary>
        /// Gets the identifiers for all of the parameters associated with the FSL subsystem finetune Access Service Feature flag.
        /// </summary>
        public IReadOnlyList<ParameterIdentifier> AccessoryServiceAccessParameterIdentifiers { get; }
    }
}

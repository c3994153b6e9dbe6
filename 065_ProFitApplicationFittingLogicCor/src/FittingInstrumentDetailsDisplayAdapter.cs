/*
 * Turns one bound fitting instrument and its virtual hearing aid into localized display strings
 * for a details panel, and raises a single DetailsChanged event whenever an underlying source
 * reports a change. BindToInstrument stores the instrument, subscribes one shared handler to
 * acoustic option, receiver change and accessory pairing events, and then fires an initial
 * notification. UnbindFromInstrument detaches the same handlers, chooses the accessory source in
 * the same order, and clears both stored references. The getters read those references on demand,
 * most of them through the marketed configuration looked up by the controller's key. The product
 * name and the paired accessory list can also read the other ear's adapter when it is this same
 * concrete type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.LEAudioDevice;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Shared.Framework.Components;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Holds at most one instrument binding at a time; each getter reads the current fields when it
    /// is called, so results follow whatever is bound at that moment.
    /// </summary>
    public class FittingInstrumentDetailsDisplayAdapter : IFittingInstrumentDetailsDisplayAdapter, IDisposable
    {
        private IFittingInstrument _fittingInstrument;
        /// <summary>
        /// Copied from the instrument at bind time rather than read through it each time, so it
        /// must be cleared together with _fittingInstrument.
        /// </summary>
        private IVirtualHearingAid _virtualHearingAid;

        /// <summary>
        /// Subscribes to the fitting instrument, starting to monitor for any accessories
        /// being paired/unpaired since that information needs to be provided before the
        /// fitting instrument is finished loading.  Any existing bindings will first be
        /// unbound.
        /// </summary>
        public void BindToInstrument(IFittingInstrument fittingInstrument)
        {
            // Unbinding first detaches every handler from a previously bound instrument, so its
            // events can no longer reach this adapter after the switch.
            UnbindFromInstrument();

            _fittingInstrument = fittingInstrument;
            _virtualHearingAid = fittingInstrument.VirtualHearingAid;
            // Without a virtual hearing aid the instrument reference stays stored, but no event is
            // subscribed and no initial notification is raised.
            if (_virtualHearingAid == null) return;

            // Begin watching for any changes that require a notification
            if (_fittingInstrument.AcousticOptionSideManager != null)
                _fittingInstrument.AcousticOptionSideManager.SelectedAcousticOptionChanged += OnDetailsChanged;
            // Every source is routed into OnDetailsChanged, so listeners receive one event type no
            // matter which part of the instrument changed.
            if (_fittingInstrument.ReceiverChangeSideManager != null)
                _fittingInstrument.ReceiverChangeSideManager.DeviceReceiverChangeCompleted += OnDetailsChanged;

            // Slot-based BLE accessories take precedence, and LE Audio is considered only when
            // slot-based streaming is not supported. UnbindFromInstrument and
            // GetCurrentlyPairedAccessories use the same order, so unsubscription reaches the same
            // source that was subscribed.
            if (_virtualHearingAid.SupportsSlotBasedBluetoothStreamingAccessories())
            {
                var accessoriesFeature = _virtualHearingAid.GetComponent<IAccessoriesFeature>();
                if (accessoriesFeature?.BleAccessories != null)
                {
                    accessoriesFeature.BleAccessories.RemotePairingStatusChanged += OnDetailsChanged;
                    accessoriesFeature.BleAccessories.StreamingAccessoryPairingStatusChanged += OnDetailsChanged;
                }
            }
            else if (_virtualHearingAid.SupportsLEAudioAccessories())
            {
                // The LE Audio service is reached through the marketed controller and its hearing
                // aid controller. A null at any link yields null, and the subscription is then
                // skipped.
                static ILEAudioDeviceService GetLeAudioDeviceService(IFittingInstrument fi) => fi.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>();
                ILEAudioDeviceService service = GetLeAudioDeviceService(_fittingInstrument);

                if (service is not null)
                {
                    service.BondedDevicesChanged += OnDetailsChanged;
                    service.BroadcastDevicesChanged += OnDetailsChanged;
                }
            }

            // Fires once right away so listeners refresh for the newly bound instrument without
            // waiting for a source event.
            OnDetailsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Mirrors BindToInstrument branch by branch, using the still-stored fields to find the
        /// objects whose events were subscribed.
        /// </summary>
        public void UnbindFromInstrument()
        {
            if (_fittingInstrument?.AcousticOptionSideManager != null)
                _fittingInstrument.AcousticOptionSideManager.SelectedAcousticOptionChanged -= OnDetailsChanged;
            if (_fittingInstrument?.ReceiverChangeSideManager != null)
                _fittingInstrument.ReceiverChangeSideManager.DeviceReceiverChangeCompleted -= OnDetailsChanged;

            if (_virtualHearingAid.SupportsSlotBasedBluetoothStreamingAccessories())
            {
                var accessoriesFeature = _virtualHearingAid.GetComponent<IAccessoriesFeature>();
                if (accessoriesFeature?.BleAccessories != null)
                {
                    accessoriesFeature.BleAccessories.RemotePairingStatusChanged -= OnDetailsChanged;
                    accessoriesFeature.BleAccessories.StreamingAccessoryPairingStatusChanged -= OnDetailsChanged;
                }
            }
            else if (_virtualHearingAid.SupportsLEAudioAccessories())
            {
                // Repeats the bind-time lookup, so the handlers come off the service that was
                // subscribed as long as the controller chain still resolves to that service.
                static ILEAudioDeviceService GetLeAudioDeviceService(IFittingInstrument fi) => fi.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>();
                ILEAudioDeviceService service = GetLeAudioDeviceService(_fittingInstrument);

                if (service is not null)
                {
                    service.BondedDevicesChanged -= OnDetailsChanged;
                    service.BroadcastDevicesChanged -= OnDetailsChanged;
                }
            }

            // After clearing, the guarded getters return null or yield nothing until the next
            // bind.
            _fittingInstrument = null;
            _virtualHearingAid = null;
        }

        /// <summary>
        /// Disposal only unbinds. A later BindToInstrument subscribes again, because no disposed
        /// state is kept.
        /// </summary>
        public void Dispose()
        {
            UnbindFromInstrument();
        }

        /// <summary>
        /// Re-raises with this adapter as the sender and empty arguments, so listeners cannot tell
        /// which source fired and must re-query the getters.
        /// </summary>
        private void OnDetailsChanged(object sender, EventArgs e)
        {
            _detailsChanged?.Invoke(this, EventArgs.Empty);
        }

        #region IFittingInstrumentDisplayAdapter Members

        /// <summary>
        /// The attribute names the backing field. Add and Remove take that field by ref so they can
        /// replace the stored delegate, and OnDetailsChanged uses a null-conditional invoke for the
        /// case where it is null.
        /// </summary>
        [WeakEvent("_detailsChanged")]
        public event EventHandler DetailsChanged
        {
            add => WeakMulticastDelegate<EventHandler>.Add(ref _detailsChanged, value);
            remove => WeakMulticastDelegate<EventHandler>.Remove(ref _detailsChanged, value);
        }
        WeakMulticastDelegate<EventHandler> _detailsChanged;

        /// <summary>
        /// Builds the product name from series or tier, plus style, plus an optional CROS marker.
        /// The instrument and hearing aid used may come from the other side: in that case both
        /// local variables are replaced, while the fields stay unchanged.
        /// </summary>
        public string GetMarketedProductName(bool includeTierWhenApplicable = true, bool includeStyle = true, 
            CrosTypeProductNameFormat crosFormat = CrosTypeProductNameFormat.Exclude, IFittingInstrumentDetailsDisplayAdapter otherSideDisplayAdapter = null)
        {
            var fittingInstrument = _fittingInstrument;
            var virtualHearingAid = _virtualHearingAid;
            CrosDeviceType? crosDeviceType = _fittingInstrument?.CrosDeviceType;
            
            // Without a CROS type on this side, the other side may decide it
            if (crosDeviceType == null)
            {
                FittingInstrumentDetailsDisplayAdapter otherSide = otherSideDisplayAdapter as FittingInstrumentDetailsDisplayAdapter;

                if (otherSide is not null)
                {
                    // The other side decides only when it is a Tx. Then its wireless configuration
                    // must report a paired aid, or it must not have been live originally, for this
                    // side to be treated as its Rx.
                    if (otherSide._fittingInstrument.CrosDeviceType == CrosDeviceType.Tx)
                    {
                        //Newly added Tx without an RX OR Offline Tx with 'no known RX paired to it'
                        if (otherSide?._virtualHearingAid?.GetComponent<IFittingConfigurationFeature>()?.WirelessConfiguration.IsAidPaired() == true ||
                            otherSide is not null && !otherSide._fittingInstrument.WasOriginallyLive)
                        {
                            // Example: the left side has no CROS type and the right adapter is an
                            // offline Tx. The type becomes Rx, and the configuration, style and
                            // fit depth below all come from the right side's instrument and
                            // hearing aid.
                            crosDeviceType = CrosDeviceType.Rx;

                            //Switch the device type and virtual hearing aid relative to primary side
                            fittingInstrument = otherSide._fittingInstrument;
                            virtualHearingAid = otherSide._virtualHearingAid;
                        }
                    }
                }
            }

            if (virtualHearingAid == null)
                return null;

            // An Rx side never shows the tier. With the default includeTierWhenApplicable of true
            // and a type of Rx, the flag becomes false and only the product series is used.
            includeTierWhenApplicable = includeTierWhenApplicable && crosDeviceType != CrosDeviceType.Rx;

            // Get the corresponding configuration object
            var configuration = NGDataUtils.GetMarketedConfiguration(fittingInstrument.MarketedHearingAidController.MarketedHearingAidConfigurationKey);

            // Build the Series/Style string
            string name = includeTierWhenApplicable ? NGTranslationUtils.GetMelverexString(configuration.MarketedProductNameStringKey) 
                : NGTranslationUtils.GetMarketedProductSeries(configuration);

            // The style name depends on the configuration and on the hearing aid's fit depth, and
            // is appended after a single space.
            if (includeStyle)
            {
                name += " " + NGTranslationUtils.GetMarketedStyleName(configuration, virtualHearingAid.GetFitDepth());
            }

            // With Full, the name becomes the argument of a translated format string: the
            // no-Bluetooth format when the type is Tx, and the with-Bluetooth format for any other
            // type. With Abbreviated, a fixed parenthesised suffix is appended, chosen by whether
            // the type is Tx.
            if (crosFormat != CrosTypeProductNameFormat.Exclude && crosDeviceType != CrosDeviceType.None)
            {
                if (crosFormat == CrosTypeProductNameFormat.Full)
                {
                    var formatString = crosDeviceType == CrosDeviceType.Tx 
                        ? UITranslator.GetString(ProFitStringKeys.FittingDetailsPanel_LiveProductNameNoBT_FORMAT) 
                        : UITranslator.GetString(ProFitStringKeys.FittingDetailsPanel_LiveProductNameWithBT_FORMAT);

                    name = string.Format(CultureInfo.CurrentCulture, 
                        formatString, 
                        name);
                }
                else if (crosFormat == CrosTypeProductNameFormat.Abbreviated)
                {
                    name += crosDeviceType == CrosDeviceType.Tx ? " (Rx)" : " (Tx)";
                }
            }
            return name;
        }

        /// <summary>
        /// Null when no instrument is bound. OtherSideSerialNumber below works the same way.
        /// </summary>
        public string SerialNumber => _fittingInstrument?.SerialNumber;

        public string OtherSideSerialNumber => _fittingInstrument?.OtherSideSerialNumber;

        /// <summary>
        /// Returns null when unbound, when no firmware version exists, or when its display string
        /// is empty. Otherwise it returns the translated title, a colon and the version, where
        /// simplified selects the form produced by GetDisplayString.
        /// </summary>
        public string GetFirmwareVersion(bool simplified)
        {
            var version = _fittingInstrument?.FirmwareVersion?.GetDisplayString(simplified);
            if (string.IsNullOrEmpty(version))
                return null;

            return string.Format(CultureInfo.CurrentCulture, "{0}: {1}", UITranslator.GetString(ProFitStringKeys.Title_FirmwareVersion), version);
        }

        /// <summary>
        /// The checks run from most to least specific, so the order matters. MultipleSwitches wins
        /// outright. SingleSwitch with a volume potentiometer gives "&lt;potentiometer&gt; +
        /// &lt;switch&gt;". A single switch alone or a potentiometer alone gives that one label,
        /// and anything else gives null.
        /// </summary>
        public string GetUserControl()
        {
            if (_fittingInstrument == null)
                return null;

            var configuration = NGDataUtils.GetMarketedConfiguration(_fittingInstrument.MarketedHearingAidController.MarketedHearingAidConfigurationKey);

            if (configuration.CircuitConfiguration.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.MultipleSwitches)
                return UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_VolumePotentiometerAndSwitch);

            if (configuration.CircuitConfiguration.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.SingleSwitch
                && configuration.CircuitConfiguration.PhysicalVolumeControlType == PRINOZO.TeldeLia.Definition.ProductStructures.PhysicalVolumeControlType.VolumePotentiometer)
                return UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_VolumePotentiometer) + " + " + UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_Switch);

            if (configuration.CircuitConfiguration.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.SingleSwitch)
                return UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_Switch); // Switch button only

            if (configuration.CircuitConfiguration.PhysicalVolumeControlType == PRINOZO.TeldeLia.Definition.ProductStructures.PhysicalVolumeControlType.VolumePotentiometer)
                return UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_VolumePotentiometer); // Volume potentiometer only

            return null;
        }

        /// <summary>
        /// Only one label is returned, and telecoil is checked first. A circuit that has both a
        /// telecoil and GMR shows only the telecoil label.
        /// </summary>
        public string GetCircuit()
        {
            if (_fittingInstrument == null)
                return null;

            var configuration = NGDataUtils.GetMarketedConfiguration(_fittingInstrument.MarketedHearingAidController.MarketedHearingAidConfigurationKey);

            if (configuration.CircuitConfiguration.HasTelecoil)
                return UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_Telecoil);

            if (configuration.CircuitConfiguration.HasGmr)
                return UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_Gmr);

            return null;
        }

        /// <summary>
        /// Only a directional configuration produces a label; every other configuration yields
        /// null.
        /// </summary>
        public string GetMicrophone()
        {
            if (_fittingInstrument == null)
                return null;

            var configuration = NGDataUtils.GetMarketedConfiguration(_fittingInstrument.MarketedHearingAidController.MarketedHearingAidConfigurationKey);

            if (configuration.CircuitConfiguration.IsDirectional)
                return UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_DirectionalMicrophone);

            return null;
        }

        /// <summary>
        /// A non-RIC shell gives the matrix label and the power level separated by a space. A RIC
        /// shell passes the power level into a translated format string instead, so the translation
        /// controls the layout.
        /// </summary>
        public string GetReceiverMatrix()
        {
            if (_virtualHearingAid == null)
                return null;

            if (_virtualHearingAid.HearingAidConfiguration.ShellCode != PRINOZO.TeldeLia.Definition.ProductStructures.ShellCode.RIC)
            {
                // Potentiometers: Add matrix number after Receiver Selection panel
                return string.Format(CultureInfo.CurrentCulture,
                    "{0} {1}",
                    UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_Matrix),
                    _virtualHearingAid.HearingAidConfiguration.MatrixPowerLevel);
            }

            // RIC: Full string for power level - Panel is too small for string and number
            return string.Format(CultureInfo.CurrentCulture,
                UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_MatrixPowerLevel),
                _virtualHearingAid.HearingAidConfiguration.MatrixPowerLevel);
        }

        /// <summary>
        /// Maps the RIC cable size code to a length label: 1 to 0 mm, 2 to 35 mm, 3 to 70 mm, 4 to
        /// 105 mm and 5 to 140 mm. Any other value, or a null from an unbound adapter, returns
        /// null. For example, size 3 puts the 70 mm label into the translated cable format.
        /// </summary>
        public string GetReceiverCableLength()
        {
            var cableSize = _fittingInstrument?.ReceiverChangeSideManager.RicCableSize;
            ProFitStringKeys? key = cableSize switch
            {
                1 => ProFitStringKeys.FittingDeviceDetail_Cable0mm,
                2 => ProFitStringKeys.FittingDeviceDetail_Cable35mm,
                3 => ProFitStringKeys.FittingDeviceDetail_Cable70mm,
                4 => ProFitStringKeys.FittingDeviceDetail_Cable105mm,
                5 => ProFitStringKeys.FittingDeviceDetail_Cable140mm,
                _ => null
            };

            return key is not null 
                ? string.Format(CultureInfo.CurrentCulture,
                    UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_Cable),
                    UITranslator.GetString(key.Value))
                : null;
        }

        /// <summary>
        /// This is an iterator, so the null check and the configuration lookup run only when the
        /// caller enumerates, not when the method is called.
        /// </summary>
        public IEnumerable<string> GetEarpieceAcousticOptions(bool includeEarbudSuffix = false, bool showVentMeasurements = true)
        {
            if(this._fittingInstrument is null)
                yield break;

            var configuration = NGDataUtils.GetMarketedConfiguration(_fittingInstrument.MarketedHearingAidController.MarketedHearingAidConfigurationKey);
            var acousticOptionsMgr = _fittingInstrument.AcousticOptionSideManager;

            // A BTE gives a first entry that combines the earhook or connector label with the tube
            // size string.
            if (configuration.ShellCode == PRINOZO.TeldeLia.Definition.ProductStructures.ShellCode.BTE)
            {
                // Need to include the tube length when on a BTE
                var bteConnectorType = acousticOptionsMgr.SelectedBTEConnector;
                string containedString = bteConnectorType.IsEarhook()
                    ? UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_Earhook)
                    : UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_BTEConnector);

                yield return 
                    string.Format(CultureInfo.CurrentCulture,
                    "{0} {1}",
                    containedString,
                    acousticOptionsMgr.GetTubeSizeString());
            }

            // The earpiece string, when present, comes next, followed by at most one more entry
            // chosen by the earpiece kind. A BTE with an earbud can therefore yield up to three
            // strings.
            string earpieceString = acousticOptionsMgr.GetEarpieceString();
            if (!string.IsNullOrEmpty(earpieceString))
                yield return earpieceString;

            // Only the earbud and vent kinds add a detail line, so any other kind stops after the
            // earpiece string.
            if (acousticOptionsMgr.CurrentEarpieceKind == EarpieceKind.Earbud)
            {
                string earbudString = acousticOptionsMgr.GetEarbudString(includeEarbudSuffix);
                if (!string.IsNullOrEmpty(earbudString))
                    yield return earbudString;
            }

            else if (acousticOptionsMgr.CurrentEarpieceKind == EarpieceKind.Vent)
            {
                // The second argument is passed as false here; showVentMeasurements is forwarded
                // from the caller.
                string ventString = acousticOptionsMgr.GetVentString(showVentMeasurements, false);
                if (!string.IsNullOrEmpty(ventString))
                    yield return ventString;
            }
        }

        /// <summary>
        /// Pairs this side with the other side's instrument. Accessories from either ear count, so
        /// a device paired to only one side still appears in the list.
        /// </summary>
        public IEnumerable<string> GetCurrentlyPairedAccessories(IFittingInstrumentDetailsDisplayAdapter otherSideDisplayAdapter = null)
        {
            FittingInstrumentDetailsDisplayAdapter otherSide = otherSideDisplayAdapter as FittingInstrumentDetailsDisplayAdapter;
            // Get all relevant fitting instruments that are not patient blocked
            IPair<IFittingInstrument> validInstruments = new Pair<IFittingInstrument>(_fittingInstrument, otherSide?._fittingInstrument);
            // Uses != true, so a missing feature or an unset IsPatientBleBlocked counts as not
            // blocked. Only an explicit blocked position, or a missing virtual hearing aid, turns
            // that side into null.
            validInstruments = validInstruments.Convert<IFittingInstrument>(fi => fi.VirtualHearingAid is not null && fi.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>()?.IsPatientBleBlocked?.Position != true ? fi : null);

            // The first protocol supported by any valid side is chosen, and slot-based is checked
            // before LE Audio. A mixed pair is therefore listed only by its slot-based
            // accessories.
            if (validInstruments.Any(fi => fi.VirtualHearingAid.SupportsSlotBasedBluetoothStreamingAccessories()))
            {
                foreach (var item in GetCurrentlyPairedSlotBasedAccessories(validInstruments))
                {
                    yield return item;
                }
            }
            else if (validInstruments.Any(fi => fi.VirtualHearingAid.SupportsLEAudioAccessories()))
            {
                foreach (var item in GetCurrentlyPairedLEAudioAccessories(validInstruments))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Lists the accessories in a fixed order. Each is included when any side's BLE sub-feature
        /// reports it paired, or when the pair is a simulation.
        /// </summary>
        private IEnumerable<string> GetCurrentlyPairedSlotBasedAccessories(IReadOnlyPair<IFittingInstrument> fittingInstruments)
        {
            // Get all the BleAccessories sub-features so that we can check if any Accessories are paired
            IPair<IBleAccessoriesSubFeature> bleAccessoriesSubFeatures = fittingInstruments.Convert<IBleAccessoriesSubFeature>(
                    fi => fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleAccessories);

            // When neither side exposes a BLE accessories sub-feature, nothing is listed, even for
            // a simulation.
            if (!bleAccessoriesSubFeatures.Any())
                yield break;

            // Live instruments are always paired in some capacity so checking is not necessary
            var isSimulation = fittingInstruments.Any(fi => !fi.WasOriginallyLive);
            // If even one side was not originally live, the whole pair is treated as a simulation,
            // and the five standard accessories are each listed without checking pairing.
            if (isSimulation || bleAccessoriesSubFeatures.Any(f => f.IsRemoteControlPaired))
            {
                yield return UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_RemoteControl);
            }

            if (isSimulation || bleAccessoriesSubFeatures.Any(f => f.IsAccessoryPaired(StreamingAccessory.RemoteSpeechEnhancer)))
            {
                yield return UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_RemoteSpeechEnhancer);
            }

            if (isSimulation || bleAccessoriesSubFeatures.Any(f => f.IsAccessoryPaired(StreamingAccessory.TVStreaminChargerDock)))
            {
                yield return UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_TvStreamerDock);
            }

            if (isSimulation || bleAccessoriesSubFeatures.Any(f => f.IsAccessoryPaired(StreamingAccessory.RemoteSpeechEnhancerCharger)))
            {
                yield return UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_RemoteMicCharger);
            }

            if (isSimulation || bleAccessoriesSubFeatures.Any(f => f.IsNuanceTableMicPaired))
            {
                yield return UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_NuanceTableMic);
            }

            // Simulations do not have virtual links paired by default
            if (bleAccessoriesSubFeatures.Any(f => f.IsAccessoryPaired(StreamingAccessory.VirtualLinkAccessory) ))
            {
                // Because the simulation shortcut is left out here, the CROS/BiCROS entry appears
                // only when a virtual link accessory is actually paired on one side.
                yield return UITranslator.GetString(ProFitStringKeys.FittingDeviceDetail_CrosBiCros);
            }
        }

        /// <summary>
        /// Follows the same pattern as the slot-based list, but reads bonded devices by category
        /// and broadcast devices by identifier from the LE Audio device service.
        /// </summary>
        private IEnumerable<string> GetCurrentlyPairedLEAudioAccessories(IReadOnlyPair<IFittingInstrument> fittingInstruments)
        {
            // Get all the LE Audio device services so that we can check if any Accessories are paired
            IPair<ILEAudioDeviceService> leAudioDeviceServices = fittingInstruments.Convert<ILEAudioDeviceService>(
                static fi => fi.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>());

            // When neither side resolves an LE Audio service, nothing is listed, even for a
            // simulation.
            if (!leAudioDeviceServices.Any())
                yield break;

            // Live instruments are always paired in some capacity so checking is not necessary
            var isSimulation = fittingInstruments.Any(static fi => !fi.WasOriginallyLive);
            // A simulation lists all four LE Audio entries. Otherwise each entry needs a matching
            // bonded device on at least one side.
            if (isSimulation || leAudioDeviceServices.Any(static le => le.BondedDevices.Any(d => d.DeviceCategory == BondedDeviceCategory.RemoteMicrophone)))
            {
                yield return UITranslator.GetString(ProFitStringKeys.ProFitStringKey_LeAudioDevice_HearingRemoteMicrophone);
            }

            if (isSimulation || leAudioDeviceServices.Any(static le => le.BondedDevices.Any(d => d.DeviceCategory == BondedDeviceCategory.MicrophonePod)))
            {
                yield return UITranslator.GetString(ProFitStringKeys.ProFitStringKey_LeAudioDevice_MicrophonePod);
            }

            // The TV streamer entry is the only one checked against broadcast devices, by matching
            // a specific device identifier rather than a category.
            if (isSimulation || leAudioDeviceServices.Any(static le => le.BroadcastDevices.Any(d => d.DeviceIdentifier == BroadcastDeviceIdentifier.ZenrovioTVStreamer)))
            {
                yield return UITranslator.GetString(ProFitStringKeys.ProFitStringKey_LeAudioDevice_TvStreamerSource);
            }

            // The remote control is checked last, so it appears at the end of the list even though
            // the slot-based list puts its remote control first.
            if (isSimulation || leAudioDeviceServices.Any(static le => le.BondedDevices.Any(d => d.DeviceCategory == BondedDeviceCategory.RemoteControl)))
            {
                yield return UITranslator.GetString(ProFitStringKeys.ProFitStringKey_LeAudioDevice_RemoteControl);
            }
        }

        #endregion
    }
}

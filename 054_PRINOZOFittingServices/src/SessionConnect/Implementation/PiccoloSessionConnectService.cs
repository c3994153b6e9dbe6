namespace PRINOZO.Fitting.Services.SessionConnect.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.EAModel;
    using PRINOZO.Common.EAModel.AcousticTranslations;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters;
    using PRINOZO.FCP.Programmers.Connection;
    using PRINOZO.FCP.Programmers.Connection.SecurityManager;
    using PRINOZO.Fitting.HearingAid;
    using PRINOZO.Fitting.Services.Framework;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.Accessories;
    using PRINOZO.VirtualFitting.Features.FittingConfiguration;
    using PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation;
    using PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation.Enums;
    using PRINOZO.VirtualFitting.Features.Framework;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.Framework.Serialization;
    using PRINOZO.VirtualFitting.Features.Indicators;
    using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

    /// <summary>
    /// Service to process to connect during a remote session
    /// </summary>
    public class PiccoloSessionConnectService : ISessionConnectService, IFittingService
    {
        /// <summary>
        /// Modeling response service
        /// </summary>
        [NeedsDependency]
        private readonly IModelingResponseService _modelResponseService = null;

        /// <summary>
        /// Serialization transaction factory
        /// </summary>
        [NeedsDependency]
        private readonly ISerializationTransactionFactory _serializationTransactionFactory = null;

        /// <summary>
        /// Serialization orchestrator
        /// </summary>
        [NeedsDependency]
        private readonly ISerializationOrchestrator _serializationOrchestrator = null;

        /// <summary>
        /// Electro Acoustic Model Service
        /// </summary>
        [NeedsDependency]
        private readonly IElectroAcousticModel _electroAcousticModel = null;

        /// <summary>
        /// Fitting configuration feature
        /// </summary>
        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature = null;

        /// <summary>
        /// Indicators feature
        /// </summary>
        [NeedsDependency]
        private readonly IIndicatorsFeatureInternal _indicatorsFeature = null;

        /// <summary>
        /// Session connect listeners
        /// </summary>
        [NeedsDependency]
        private readonly IEnumerable<ISessionConnectListener> _sessionConnectListeners = null;

        /// <summary>
        /// Ble device connection
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IBleDeviceConnection _bleDeviceConnection = null;

        /// <summary>
        /// Accessories feature
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IAccessoriesFeature _accessoriesFeature = null;

        /// <summary>
        /// Fitting formula options
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IFittingFormulaOptions _fittingFormulaOptions = null;

        /// <summary>
        /// Categorized logger
        /// </summary>
        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// Pairing address parameters that are to be specifically removed during packing and merging of a session
        /// </summary>
        private readonly Lazy<IEnumerable<ParameterIdentifier>> _pairingAddressParameters = new (() =>
        {
            // The instance Lazy refers to the static SIRK identifiers, which are initialized
            // before any instance exists. Removing these entries drops both the legacy and the
            // current binaural SIRK.
            var parameterIdentifiers = new List<ParameterIdentifier>
            {
                new ParameterIdentifier("NfmiGlobal", "OppositeSideNfmiDeviceId"),
                new ParameterIdentifier("FittingConfiguration", "OppositeSideSerialNumber"),
                _legacyAftonBinauralSirkParameterIdentifier,
                _fittingConfigurationBinauralSirkParameterIdentifier,
            };
            // Both the legacy and the current opposite-side bond-key sets are included, so a
            // refusal removes whichever set the session carries.
            parameterIdentifiers.AddRange(OppositeSidePairingParameterProvider.GetLegacyOppositeSideE2eBondKeyParameters());
            parameterIdentifiers.AddRange(OppositeSidePairingParameterProvider.GetOppositeSideE2eBondKeyParameters());
            return parameterIdentifiers;
        });

        /// <summary>
        /// Initializes a new instance of the <see cref="PiccoloSessionConnectService"/> class.
        /// </summary>
        /// <param name="logger">Logger</param>
        public PiccoloSessionConnectService(Logger logger)
        {
            // The logger category is bound to SessionConnectService, so messages from this class
            // are logged under that category.
            this._categorizedLogger = logger.BindCategory(typeof(SessionConnectService));
        }

        /// <summary>
        /// Copy the settings from the specified aid
        /// </summary>
        /// <param name="sourceHearingAidController">The hearing aid to source the settings from</param>
        /// <param name="copyPairingAddressIfPossible">Attempt to copy the pairing address into the current aid. Has to meet certain conditions</param>
        /// <returns>True if an attempt was made to copy the pairing address from the source hearing aid into the live aid</returns>
        public bool CopySettingsFrom(IHearingAidController sourceHearingAidController, bool copyPairingAddressIfPossible)
        {
            // The three scopes are opened in this order and disposed in reverse. Listener
            // transactions, serialization and model-changed events all stay open until every step
            // below is done, including the formula-option transfer.
            using (this.BeginSessionConnectTransaction())
            using (this._serializationTransactionFactory.BeginSerializationTransaction())
            using (this._modelResponseService.ModelChangedEventSuppressor.BeginTransaction())
            {
                var sessionSerialization = sourceHearingAidController.VirtualHearingAid.SerializationOrchestrator.Serialize(copyPairingAddressIfPossible);
                // ToList makes a per-call copy, so the slot and product-specific entries added
                // below never build up in the shared static list across calls.
                var aidIsKingParameters = _aidIsKingParameters.Value.ToList();
                if (this._accessoriesFeature?.BleAccessories != null)
                {
                    // Slots are numbered from 1 through AccessorySlotCount inclusive. For example,
                    // a count of 3 adds BleAccessoryAssociationDatabase1, 2 and 3, eight
                    // parameters each.
                    for (int i = 1; i < this._accessoriesFeature.BleAccessories.AccessorySlotCount + 1; i++)
                    {
                        aidIsKingParameters.AsList().Add(new ParameterIdentifier("BleAccessoryAssociationDatabase" + i, "AccessoryAccessAddress"));
                        aidIsKingParameters.AsList().Add(new ParameterIdentifier("BleAccessoryAssociationDatabase" + i, "AccessoryBleRadioMacAddress"));
                        aidIsKingParameters.AsList().Add(new ParameterIdentifier("BleAccessoryAssociationDatabase" + i, "AccessoryChannelInfo"));
                        aidIsKingParameters.AsList().Add(new ParameterIdentifier("BleAccessoryAssociationDatabase" + i, "AccessoryCodecId"));
                        aidIsKingParameters.AsList().Add(new ParameterIdentifier("BleAccessoryAssociationDatabase" + i, "AccessoryNumChannels"));
                        aidIsKingParameters.AsList().Add(new ParameterIdentifier("BleAccessoryAssociationDatabase" + i, "AccessoryProductId"));
                        aidIsKingParameters.AsList().Add(new ParameterIdentifier("BleAccessoryAssociationDatabase" + i, "AccessoryAssociationDeviceIndex"));
                        aidIsKingParameters.AsList().Add(new ParameterIdentifier("BleAccessoryAssociationDatabase" + i, "AccessoryTransportVersion"));
                    }

                    // This entry is already in the static list. The duplicate does no harm,
                    // because RemoveParameters removes an identifier only while it is still
                    // present.
                    aidIsKingParameters.AsList().Add(new ParameterIdentifier("Monitor", "PairedDeviceType"));
                }

                // Some custom devices do not support features like Voice Indicators, Remote Up/Remote Down, and/or Visible Indicators.
                if (sourceHearingAidController.VirtualHearingAid.HearingAidConfiguration.ProductType == ProductType.Custom)
                {
                    // VentId is taken from the live aid rather than the session when the session
                    // aid is a custom product.
                    aidIsKingParameters.AsList().AddRange(_ignoredByCustomDeviceParameters);
                }

                // The session connect module prevents the user from changing SCIF-related settings if two conditions are met:
                // 1) SCIF is disabled in the virtual HA model.
                // 2) SCIF is NOT enabled in the live aid.
                // Because of this, we must prevent both SCIF settings from being copied from the source aid if one condition is met
                // but the other is not. Otherwise, they can get out of sync with each other.
                if (this._fittingConfigurationFeature.ScifCompatibility != ScifCompatibility.Required)
                {
                    // This only applies when SCIF is not required. IsScifAllowed always stays with
                    // the live aid, and IsScifEnabled also stays with it when the live aid does
                    // not allow SCIF (null counts as not allowed). This keeps the two values
                    // consistent with each other.
                    aidIsKingParameters.AsList().Add(Mda.IsScifAllowed);
                    if (!(this._fittingConfigurationFeature.IsScifAllowed ?? false))
                    {
                        aidIsKingParameters.AsList().Add(Mda.IsScifEnabled);
                    }
                }

                // The aid-is-king removal, the pairing removal and the visible-indicator removal
                // must all finish before the serialization is converted and deserialized at the
                // steps below. Anything still present at that point is written to the live aid.
                RemoveParameters(sessionSerialization, aidIsKingParameters);
                // This check may also add a recomputed opposite-side NFMI ID to the session
                // serialization. That value only takes effect because conversion happens
                // afterwards.
                bool wasPairingAddressCopied = this.RemovePairingIfNotAllowed(sessionSerialization, sourceHearingAidController, copyPairingAddressIfPossible);
                this.RemoveVisibleIndicatorParametersIfNecessary(sessionSerialization, sourceHearingAidController);

                // The live aid's voice phrases are captured before deserialization, which may
                // overwrite them. They are put back once the copy is done.
                IReadOnlyList<IndicatorVoicePhraseData> voicePhrases = this._indicatorsFeature.GetIndicatorVoicePhrases();
                // The conversion uses the live aid's electro-acoustic model, so the values are
                // interpreted for the target device rather than the session device.
                var rmiv = sessionSerialization.ToModeledValues(this._electroAcousticModel);
                this._serializationOrchestrator.Deserialize(rmiv);

                // These two parameters have to be overridden in case the session aid serialization indicates
                // it has yet to be checked for a fitting formula conflict or the user hasn't seen the acoustic
                // options prompt yet. No matter which EA options, sound log state, or manufacturing state
                // that the live aid (i.e. target device) or the source aid (i.e. session) is, the first time
                // the hearing aid is connected with the Virtual Hearing Aid in the fitting app workflow,
                // the acoustic options prompt will be displayed and if EA options are turned on, then the target
                // device will have its EA options overwritten with the session EA options.
                this._fittingConfigurationFeature.AcousticOptionsPromptOccurred = true;
                // These assignments come after Deserialize, so they take precedence over any
                // values the session carried for them.
                this._fittingConfigurationFeature.CheckForFittingFormulaConflict = false;
                // The live aid stays in FollowUp only when both the session aid and the live aid
                // are in FollowUp. Any other combination resets it to FirstFit.
                if (((IComponentContainer)sourceHearingAidController).GetComponent<IFittingConfigurationFeature>().FittingProgress != VirtualFitting.ComponentFramework.Data.FittingProgress.FollowUp ||
                    this._fittingConfigurationFeature.FittingProgress != VirtualFitting.ComponentFramework.Data.FittingProgress.FollowUp)
                {
                    // Unless both the session aid and the live aid are past the first fit, set the live aid to first fit.
                    this._fittingConfigurationFeature.FittingProgress = VirtualFitting.ComponentFramework.Data.FittingProgress.FirstFit;
                }

                if (wasPairingAddressCopied)
                {
                    // Side or identity lookup can throw while the aid is being reconfigured. In
                    // that case the fallback message is logged instead, and the copy still
                    // completes.
                    try
                    {
                        this._categorizedLogger.Info(string.Format(CultureInfo.InvariantCulture, "The pairing information is pushed into the {0} hearing aid during a session connect [Serial Number = {1}]", this._fittingConfigurationFeature.Side.Position.ToString(), this._fittingConfigurationFeature.WirelessConfiguration.ThisAidIdentity.AidPairingId));
                    }
                    catch (Exception)
                    {
                        this._categorizedLogger.Info("The pairing information is pushed into the hearing aid during a session connect");
                    }
                }

                // The restore runs after Deserialize, so phrases disabled on the live aid are not
                // replaced by the session's.
                this._indicatorsFeature.RestoreDisabledIndicatorVoicePhrases(voicePhrases);

                // Formula options are transferred by their own serialize/deserialize path, after
                // the parameter deserialization and still inside the open transactions.
                this.TransferFittingFormulaOptionsSettings(sourceHearingAidController);
                return wasPairingAddressCopied;
            }
        }

        /// <summary>
        /// Remove the given parameters from an instance of the serialized session data for a virtual hearing aid 
        /// </summary>
        /// <param name="vhaSerialization">The instance of serialized session data</param>
        /// <param name="ignoredParameters">The parameters to remove</param>
        private static void RemoveParameters(ReadOnlyModeledInstrumentValues vhaSerialization, IEnumerable<ParameterIdentifier> ignoredParameters)
        {
            foreach (var identifier in ignoredParameters)
            {
                // The Contains check lets the list name parameters the session lacks, or name the
                // same one twice, without failing.
                if (vhaSerialization.Contains(identifier))
                {
                    vhaSerialization.Remove(identifier);
                }
            }
        }

        /// <summary>
        /// Remove pairing parameters if a copy of the pairing address is not allowed
        /// </summary>
        /// <param name="sessionSerialization">The serialized session data</param>
        /// <param name="sourceSessionHearingAidController">The hearing aid being used as the source to update the virtual hearing aid with</param>
        /// <param name="copyPairingAddressIfPossible">Attempt to copy the pairing address from the source to the target device if it is possible</param>
        /// <returns>True if the pairing address is to be copied</returns>
        private bool RemovePairingIfNotAllowed(ReadOnlyModeledInstrumentValues sessionSerialization, IHearingAidController sourceSessionHearingAidController, bool copyPairingAddressIfPossible)
        {
            // The && short-circuits, so when the caller did not ask for pairing,
            // AllowedToCopyPairingAddress never runs and never changes the serialization.
            bool copyenablePairingAddress = copyPairingAddressIfPossible && this.AllowedToCopyPairingAddress(sourceSessionHearingAidController, sessionSerialization);
            // When pairing is not allowed, every pairing address parameter is removed, including
            // both legacy and current bond-key sets and both SIRK identifiers. This way no partial
            // binaural pairing reaches the live aid.
            if (copyenablePairingAddress == false)
            {
                // If the pairing address is unable to be copied, then remove all the pairing address parameters
                // from the serialized session data set.
                RemoveParameters(sessionSerialization, this._pairingAddressParameters.Value);
            }

            return copyenablePairingAddress;
        }

        /// <summary>
        /// Remove parameters that enable/disable visible indicators if necessary
        /// </summary>
        /// <param name="rmiv">The serialized session data</param>
        /// <param name="sourceHearingAidController">The hearing aid being used as the source to update the virtual hearing aid with</param>
        /// <remarks>
        /// If one of the hearing aids (it doesn't matter which one) does not support Visible Indidcators while the other hearing
        /// aid does, the aid that supports it will inherit the other hearing aid's visible indicator. This causes an issue during
        /// a session connect because as soon as the hearing aid boots up (which is as soon it establishes a connection to Fitting
        /// Suite which is even before the hearing aid update mechanism has kicked off), a write instrument record of Visible
        /// Indicator parameters is immediately sent to the live aid which can cause a manufacturing data CRC mismatch to occur.
        /// In order alleviate this, the parameters that enable to disable visible indicators will be removed from the serialized
        /// session data if either of the hearing aids does not support Visible Indidcators while the other hearing aid does.
        /// </remarks>
        private void RemoveVisibleIndicatorParametersIfNecessary(ReadOnlyModeledInstrumentValues rmiv, IHearingAidController sourceHearingAidController)
        {
            var sourceIndicatorsFeature = sourceHearingAidController.GetComponent<IIndicatorsFeature>();
            // Support is judged by whether the IsLedEnabled adjustment exists at all, not by its
            // value. A missing indicators feature also counts as unsupported.
            bool virtualHaSupportsVisibleIndicators = this._indicatorsFeature?.IsLedEnabled != null;
            bool sourceHaSupportsVisibleIndicators = sourceIndicatorsFeature?.IsLedEnabled != null;
            // The parameters are removed only when exactly one side supports visible indicators.
            // When both or neither do, the session values pass through unchanged.
            if (virtualHaSupportsVisibleIndicators != sourceHaSupportsVisibleIndicators)
            {
                RemoveParameters(rmiv, _visibleIndicatorParameters);

                // If the hearing aid already has the IsLedEnabled parameter configured, do not set it.
                // If the hearing aid doesn't have the IsLedEnabled parameter configured (which is true if only
                // one of the hearing aids supports visible indicators), configure it based on the visual
                // preference (which is virtual hearing aid). Even though the hearing aid has the IsLedEnabled
                // parameter configured, the session aid's visual preference is important to configure
                // right away so when Processing Suite (one of its responsibilities) retrieves a list of
                // serialized parameters, it gets the right structure set to write to the remote hearing aid(s)
                // in subsequent Fit calls (i.e. in the PIPA).
                if (!sourceHaSupportsVisibleIndicators && virtualHaSupportsVisibleIndicators)
                {
                    // This runs only when the live aid supports visible indicators and the session
                    // aid does not. The LED is then turned on, even if the adjustment is currently
                    // disabled.
                    this._indicatorsFeature.IsLedEnabled.SetPositionEvenIfDisabled(true);
                }
            }
        }

        /// <summary>
        /// Transfer the session hearing aid's fitting formula options settings
        /// to the target hearing aid
        /// </summary>
        /// <param name="sourceHearingAidController">Source session hearing aid controller</param>
        private void TransferFittingFormulaOptionsSettings(IHearingAidController sourceHearingAidController)
        {
            var sessionAidOptions = sourceHearingAidController.GetComponent<IFittingFormulaOptions>();
            // Both aids must expose fitting formula options. If either lacks them, nothing is
            // transferred and no error is raised.
            if (this._fittingFormulaOptions != null && sessionAidOptions != null)
            {
                // Serialize the session aid's fitting formula settings and then
                // deserialize them to the live hearing aid's settings.
                var fittingFormulaSettings = sessionAidOptions.Serialize();
                this._fittingFormulaOptions.Deserialize(fittingFormulaSettings);
            }
        }

        /// <summary>
        /// Determine if pairing information should be copied if possible
        /// </summary>
        /// <param name="sourceSessionHearingAidController">The hearing aid being used as the source to update the virtual hearing aid with</param>
        /// <param name="serializedSourceSession">Serialized session data</param>
        /// <returns>True if pairing information should be copied if possible</returns>
        /// <remarks>
        /// Even if the user selected "Copy E2E settings" from the Copy Settings dialog, the hearing aid must meet certain
        /// conditions to transfer E2E settings/parameters in the Copy Settings dialog workflow. These conditions are meant
        /// to mimic the same conditions in the legacy session connect.
        /// 
        /// Copy the pairing data only if
        /// 1) Source aid is paired
        /// 2) Virtual aid is not paired.
        /// 3) Source aid serial number = Virtual HA serial number
        /// </remarks>
        private bool AllowedToCopyPairingAddress(IHearingAidController sourceSessionHearingAidController, ReadOnlyModeledInstrumentValues serializedSourceSession)
        {
            // Without a BLE connection the live aid's identity resolving key cannot be read later,
            // so pairing is refused immediately.
            if (this._bleDeviceConnection == null)
            {
                return false;
            }

            if (sourceSessionHearingAidController == null)
            {
                return false;
            }

            var sourceHaFittingConfigurationFeature = sourceSessionHearingAidController.GetComponent<IFittingConfigurationFeature>();

            // The checks run in this order: E2E support, session aid paired, live aid not paired,
            // and then an exact ordinal serial number match. The first failure is logged and
            // returns false.
            if (!sourceSessionHearingAidController.VirtualHearingAid.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.SupportedNfmiE2e))
            {
                this._categorizedLogger.Info($"{nameof(AllowedToCopyPairingAddress)}: The session aid {sourceHaFittingConfigurationFeature.SerialNumber} does not support E2E control.");
                return false;
            }

            if (!sourceHaFittingConfigurationFeature.WirelessConfiguration.IsAidPaired())
            {
                this._categorizedLogger.Info($"{nameof(AllowedToCopyPairingAddress)}: The session aid {sourceHaFittingConfigurationFeature.SerialNumber} is not paired with another aid.");
                return false;
            }

            if (this._fittingConfigurationFeature.WirelessConfiguration.IsAidPaired())
            {
                this._categorizedLogger.Info($"{nameof(AllowedToCopyPairingAddress)}: The live aid {this._fittingConfigurationFeature.SerialNumber} is already paired with an aid.");
                return false;
            }

            // The comparison is ordinal and case-sensitive, so the serial numbers must match
            // character for character.
            if (!string.Equals(sourceHaFittingConfigurationFeature.SerialNumber, this._fittingConfigurationFeature.SerialNumber, StringComparison.Ordinal))
            {
                this._categorizedLogger.Info($"{nameof(AllowedToCopyPairingAddress)}: Serial numbers {sourceHaFittingConfigurationFeature.SerialNumber} and {this._fittingConfigurationFeature.SerialNumber} do not match.");
                return false;
            }

            // There are two providers. One holds the target-device identifiers and one holds the
            // session identifiers. The session data may hold pairing values under either set, and
            // both are checked below.
            var targetDeviceOppositeSidePairingParameters = new OppositeSidePairingParameterProvider(false, false);
            var sessionOppositeSidePairingParameters = new OppositeSidePairingParameterProvider(true, false);
            // Aids with the LegacyNfmiE2e capability need an opposite-side NFMI ID in the session.
            // The IRK and bond-key checks further down are skipped for them.
            bool isAftonAid = sourceSessionHearingAidController.VirtualHearingAid.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.LegacyNfmiE2e);
            // A missing NFMI ID is rebuilt from the opposite-side serial number. If it cannot be
            // rebuilt, pairing is refused.
            if (isAftonAid && !serializedSourceSession.ContainsKey(sessionOppositeSidePairingParameters.OppositeSideNfmiAddressParameterIdentifier))
            {
                // For a wired (i.e. non-OTA-DFU capable) Afton Block, the opposite side NFMI device ID will not be transmitted
                // after it gets paired with another aid. To mitigate this, reconstruct the NFMI ID of the opposite side device
                // from the serial number of the opposite side device, provided that the opposite side is not running splash
                // (i.e. serial number with all zeros).
                if (serializedSourceSession.TryGetValue(sessionOppositeSidePairingParameters.OppositeSideSerialNumberParameterIdentifier, out var oppositeSideSerialNumber) &&
                    oppositeSideSerialNumber is string serialNumber && !string.IsNullOrEmpty(serialNumber) &&
                    serialNumber.Any(x => x != '0'))
                {
                    int ComputedNfmiId = NearFieldMagneticInductionAddressEncoder.GenerateId(serialNumber);
                    this._categorizedLogger.Info($"{nameof(AllowedToCopyPairingAddress)}: The opposite side NFMI device ID was not available in the session, but the opposite side serial number was, recreated NFMI ID of {ComputedNfmiId}.");
                    // The computed ID is written into the session serialization itself, so it is
                    // copied to the live aid along with the other pairing parameters.
                    serializedSourceSession[sessionOppositeSidePairingParameters.OppositeSideNfmiAddressParameterIdentifier] = ComputedNfmiId;
                }
                else
                {
                    this._categorizedLogger.Warn($"{nameof(AllowedToCopyPairingAddress)}: The opposite side NFMI device ID was not available in the session.");
                    return false;
                }
            }

            // For aids that are not legacy Afton aids, the opposite side IRK has to be present in the session. If the BLE MAC
            // addresses of the session aid and the live aid differ, the bond keys are recalculated with the OutOfBandPairingAlgorithm
            // from the live aid's identity resolving key and the opposite side IRK in the session, and then compared with the
            // bond keys in the session data.
            if (!isAftonAid)
            {
                // The opposite-side IRK is accepted under either the target-device or the session
                // identifier. Pairing is refused only if both are absent.
                if (!serializedSourceSession.ContainsKey(targetDeviceOppositeSidePairingParameters.OppositeSidePairedIdentityResolvingKeyIdentifier) &&
                    !serializedSourceSession.ContainsKey(sessionOppositeSidePairingParameters.OppositeSidePairedIdentityResolvingKeyIdentifier))
                {
                    this._categorizedLogger.Warn($"{nameof(AllowedToCopyPairingAddress)}: The opposite side IRK was not available in the session.");
                    return false;
                }

                // When the session aid and the live aid report the same BLE MAC address, the
                // session bond keys are taken as they are, without being recomputed.
                if (sourceHaFittingConfigurationFeature.WirelessConfiguration.ThisAidIdentity.BleMacAddress != this._fittingConfigurationFeature.WirelessConfiguration.ThisAidIdentity.BleMacAddress)
                {
                    try
                    {
                        var outOfBandPairingAlgorithm = new FCP.FirmwareServices.OppositeSidePairing.Implementation.OutOfBandPairingAlgorithm(
                            FCP.FirmwareServices.OppositeSidePairing.Implementation.OutOfBandPairingAlgorithm.DefaultIntermediatePassword,
                            FCP.FirmwareServices.OppositeSidePairing.Implementation.OutOfBandPairingAlgorithm.DefaultLongTermKeyPassword,
                            FCP.FirmwareServices.OppositeSidePairing.Implementation.OutOfBandPairingAlgorithm.DefaultEdivAndRandPassword);

                        // Retrieve the live aid's identity resolving key
                        var myBondKeys = this._bleDeviceConnection.AsBleSecurityManagerDeviceConnection().DeviceIdentity.IdentityResolvingKey;

                        IOppositeSidePairingParameterProvider sessionOppositeSideParameterProvider = targetDeviceOppositeSidePairingParameters;
                        // If the session-style IRK identifier is present, it is preferred, and the
                        // LTK, EDIV and Rand are then read under that same provider. This keeps
                        // all four values from one identifier set.
                        if (serializedSourceSession.ContainsKey(sessionOppositeSidePairingParameters.OppositeSidePairedIdentityResolvingKeyIdentifier))
                        {
                            // Use the session parameters if the session holds them,
                            // otherwise use the target device parameters
                            sessionOppositeSideParameterProvider = sessionOppositeSidePairingParameters;
                        }

                        var sessionOppositeSideBondKeys = serializedSourceSession[sessionOppositeSideParameterProvider.OppositeSidePairedIdentityResolvingKeyIdentifier] as IEnumerable<int>;
                        // The IRK must have exactly 16 entries. Any other length, or a value that
                        // is not an int sequence, refuses pairing without logging.
                        if (sessionOppositeSideBondKeys == null || sessionOppositeSideBondKeys.Count() != 16)
                        {
                            return false;
                        }

                        // The session IRK is reversed before generation, while the expected LTK
                        // and Rand below are used in stored order. Changing either ordering will
                        // make the comparison fail.
                        var reversedBondKeysFromSession = new IdentityResolvingKeyCollection(sessionOppositeSideBondKeys.ConvertToTypedEnumerable<byte>().Reverse());
                        var generatedBondKeys = outOfBandPairingAlgorithm.GenerateBondKeys(myBondKeys, reversedBondKeysFromSession);

                        var expectedLongTermKey = new IdentityResolvingKeyCollection((serializedSourceSession[sessionOppositeSideParameterProvider.LongTermKeyParameterIdentifier] as IEnumerable<int>).ConvertToTypedEnumerable<byte>());
                        // The EDIV is read as an int and narrowed to ushort for the comparison.
                        // For example, 70000 wraps to 4464.
                        int expectedEncryptedDiversifier = (int)serializedSourceSession[sessionOppositeSideParameterProvider.EncryptedDiversifierParameterIdentifier];
                        var expectedRandomNumber = (serializedSourceSession[sessionOppositeSideParameterProvider.RandomValueParameterIdentifier] as IEnumerable<int>).ConvertToTypedEnumerable<byte>().AsReadOnlyCollection();
                        var expectedOppositeSideBondKeys = new FCP.Programmers.Connection.SecurityManager.BleDeviceBondKeys(null, expectedLongTermKey, (ushort)expectedEncryptedDiversifier, expectedRandomNumber);

                        // Pairing is copied only if the keys generated from the live aid's IRK and
                        // the session's opposite-side IRK equal the keys stored in the session.
                        bool areGeneratedBondKeysCorrect = expectedOppositeSideBondKeys.Equals(generatedBondKeys);

                        if (!areGeneratedBondKeysCorrect)
                        {
                            this._categorizedLogger.Warn($"{nameof(AllowedToCopyPairingAddress)}: The E2E bond keys in the session did not match the expected values.");
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        this._categorizedLogger.Info("Caught unhandled exception " + ex.Message + " attempting to check E2E bond key parameters in session data", ex);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Begin a transaction to connect the aid while in session
        /// </summary>
        /// <returns>Session connect transaction</returns>
        private IDisposable BeginSessionConnectTransaction()
        {
            // All listener transactions begin immediately, when this method is called, not when
            // the returned object is disposed. ToArray forces that, so each listener's transaction
            // begins exactly once.
            var internalTransactions = this._sessionConnectListeners?.Select(x => x.BeginSessionConnectTransaction()).ToArray();

            // Disposal goes through the listeners in the order they began. Null transactions
            // returned by listeners are skipped.
            return new DisposableTransaction(() =>
            {
                if (internalTransactions != null)
                {
                    foreach (var transaction in internalTransactions)
                    {
                        transaction?.Dispose();
                    }
                }
            });
        }

        /// <summary>
        /// List of parameters that the Aid is King
        /// </summary>
        private static readonly Lazy<IEnumerable<ParameterIdentifier>> _aidIsKingParameters = new (() =>
        {
            // These values stay with the live aid and are never taken from the session. They
            // include feedback-canceller characterization and per-memory FBC settings for Memory1
            // to Memory5, identity and manufacturing data, audiogram sources, and battery and side
            // values.
            var parameterIdentifiers = new List<ParameterIdentifier>
            {
                new ParameterIdentifier("Characterization", "MaximumStableGainOmniFbcOn"),
                new ParameterIdentifier("Characterization", "MaximumStableGainOmniFbcOff"),
                new ParameterIdentifier("Characterization", "MaximumStableGainDirectionalFbcOn"),
                new ParameterIdentifier("Characterization", "MaximumStableGainDirectionalFbcOff"),
                new ParameterIdentifier("Characterization", "MaximumStableGainHighFrequencyDirectionalFbcOn"),
                new ParameterIdentifier("Characterization", "MaximumStableGainHighFrequencyDirectionalFbcOff"),
                new ParameterIdentifier("System", "FbcInitializationAttempted"),
                new ParameterIdentifier("System", "FbcInitializationCompleted"),
                new ParameterIdentifier("System", "FbcAutoBulkDelayEnable"),
                new ParameterIdentifier("FbcCalibration", "FbcBulkDelayCompleted"),
                new ParameterIdentifier("Memory1", "FbcOutputPhaseModulationArtifactReductionEnable"),
                new ParameterIdentifier("Memory2", "FbcOutputPhaseModulationArtifactReductionEnable"),
                new ParameterIdentifier("Memory3", "FbcOutputPhaseModulationArtifactReductionEnable"),
                new ParameterIdentifier("Memory4", "FbcOutputPhaseModulationArtifactReductionEnable"),
                new ParameterIdentifier("Memory5", "FbcOutputPhaseModulationArtifactReductionEnable"),
                new ParameterIdentifier("Memory1", "FbcOutputPhaseModulationArtifactReductionPlusEnable"),
                new ParameterIdentifier("Memory2", "FbcOutputPhaseModulationArtifactReductionPlusEnable"),
                new ParameterIdentifier("Memory3", "FbcOutputPhaseModulationArtifactReductionPlusEnable"),
                new ParameterIdentifier("Memory4", "FbcOutputPhaseModulationArtifactReductionPlusEnable"),
                new ParameterIdentifier("Memory5", "FbcOutputPhaseModulationArtifactReductionPlusEnable"),
                new ParameterIdentifier("Memory1", "FbcOpmarModeFineTune"),
                new ParameterIdentifier("Memory2", "FbcOpmarModeFineTune"),
                new ParameterIdentifier("Memory3", "FbcOpmarModeFineTune"),
                new ParameterIdentifier("Memory4", "FbcOpmarModeFineTune"),
                new ParameterIdentifier("Memory5", "FbcOpmarModeFineTune"),
                new ParameterIdentifier("Memory1", "FbcEnable"),
                new ParameterIdentifier("Memory2", "FbcEnable"),
                new ParameterIdentifier("Memory3", "FbcEnable"),
                new ParameterIdentifier("Memory4", "FbcEnable"),
                new ParameterIdentifier("Memory5", "FbcEnable"),
                new ParameterIdentifier("Memory1", "FbcMode"),
                new ParameterIdentifier("Memory2", "FbcMode"),
                new ParameterIdentifier("Memory3", "FbcMode"),
                new ParameterIdentifier("Memory4", "FbcMode"),
                new ParameterIdentifier("Memory5", "FbcMode"),
                new ParameterIdentifier("Memory1", "FbcOpmFrequencyShift"),
                new ParameterIdentifier("Memory2", "FbcOpmFrequencyShift"),
                new ParameterIdentifier("Memory3", "FbcOpmFrequencyShift"),
                new ParameterIdentifier("Memory4", "FbcOpmFrequencyShift"),
                new ParameterIdentifier("Memory5", "FbcOpmFrequencyShift"),
                new ParameterIdentifier("Memory1", "FbcLowSensitivityNlmsAdaptationRate"),
                new ParameterIdentifier("Memory2", "FbcLowSensitivityNlmsAdaptationRate"),
                new ParameterIdentifier("Memory3", "FbcLowSensitivityNlmsAdaptationRate"),
                new ParameterIdentifier("Memory4", "FbcLowSensitivityNlmsAdaptationRate"),
                new ParameterIdentifier("Memory5", "FbcLowSensitivityNlmsAdaptationRate"),
                new ParameterIdentifier("Memory1", "FbcHighSensitivityNlmsAdaptationRate"),
                new ParameterIdentifier("Memory2", "FbcHighSensitivityNlmsAdaptationRate"),
                new ParameterIdentifier("Memory3", "FbcHighSensitivityNlmsAdaptationRate"),
                new ParameterIdentifier("Memory4", "FbcHighSensitivityNlmsAdaptationRate"),
                new ParameterIdentifier("Memory5", "FbcHighSensitivityNlmsAdaptationRate"),
                new ParameterIdentifier("Monitor", "PairedDeviceType"),
                new ParameterIdentifier("BleSystem", "ManufacturerName"),
                Mda.CatalogId,
                Mda.HearingAidConfigurationId,
                Mda.MasterMarketingLineId,
                new ParameterIdentifier("System", "ParameterSetStyle"),
                Mda.FitDepth,
                Mda.ManufacturingState,
                new ParameterIdentifier("DeviceManufacturing", "SerialNumber"),
                new ParameterIdentifier("DeviceManufacturing", "CircuitId"),
                Mda.IsBrandedBySuite,
                Mda.IsDemoUnit,
                Mda.DataLogClearedTime,
                Mda.ReceiverChangeInProgress,
                new ParameterIdentifier("DeviceManufacturing", "NfmiDeviceId"),
                new ParameterIdentifier("FittingConfiguration", "DeviceName"),
                new ParameterIdentifier("DeviceManufacturing", "BleRadioMacAddress"),
                new ParameterIdentifier("BleConfiguration", "Memory5Name"),
                Mda.AllowedToBeReadByAnyZenrovioInspire,

                // Audiogram Index 0-7 need to be skipped since serialized data uses Left/Right Audiagram
                Mda.AudiogramAclSource,
                Mda.AirConductionThresholds,
                Mda.AirConductionNoResponses,

                // Audiogram Index 0-7 need to be skipped since serialized data uses Left/Right Audiagram
                Mda.AudiogramUclSource,
                Mda.UncomfortableThresholds,

                // Audiogram Index 0-7 need to be skipped since serialized data uses Left/Right Audiagram
                Mda.AudiogramBclSource,
                Mda.BoneConductionThresholds,
                Mda.BoneConductionNoResponses,
                Mda.IsFirmwareUpdateInProgress,
                Mda.FittingTime,
            };

            // Manufacturing channel masks require the index to be communicated along with the id, name and flag value.
            parameterIdentifiers.AddRange(Enumerable.Range(0, 8).Select(elementIndex => new ParameterIdentifier(Mda.IsFastCompressorChannelMaskEnabled.Context, Mda.IsFastCompressorChannelMaskEnabled.Name, elementIndex)));
            // This and the entries below are added after the channel masks. Their order does not
            // matter, because removal checks each identifier separately.
            parameterIdentifiers.Add(new ParameterIdentifier("FittingConfiguration", "Side"));
            parameterIdentifiers.Add(new ParameterIdentifier("System", "AidStyle"));
            parameterIdentifiers.Add(new ParameterIdentifier("System", "AidType"));
            parameterIdentifiers.Add(new ParameterIdentifier("System", "BatteryLevelKneePointVoltage"));
            parameterIdentifiers.Add(new ParameterIdentifier("System", "LowBatteryThreshold"));
            parameterIdentifiers.Add(new ParameterIdentifier("System", "LowBatteryWhileStreamingThreshold"));
            parameterIdentifiers.Add(new ParameterIdentifier("System", "StandardBatteryCapacity"));
            parameterIdentifiers.Add(new ParameterIdentifier("SleepMonitor", "SleepMonitorMicVolumeReduction"));

            return parameterIdentifiers;
        });

        /// <summary>
        /// Annoying special parameterIdentifier on ks35679 devices
        /// </summary>
        private static readonly ParameterIdentifier _legacyAftonBinauralSirkParameterIdentifier = new ParameterIdentifier("BleSystem", "OtherHaBinauralSetIdentityResolvingKey"); // Legacy Afton only

        /// <summary>
        /// Newer Zenrovio Piccolo style parameterIdentifier
        /// </summary>
        private static readonly ParameterIdentifier _fittingConfigurationBinauralSirkParameterIdentifier = new ParameterIdentifier("FittingConfiguration", "OppositeSideBinauralSetIdentityResolvingKey");

        /// <summary>
        /// List of visible indicator parameters
        /// </summary>
        private static readonly IEnumerable<ParameterIdentifier> _visibleIndicatorParameters = new List<ParameterIdentifier>
        {
            new ParameterIdentifier("System", "BleBondSuccessVisibleIndicatorEnable"),
            new ParameterIdentifier("System", "DfuSuccessVisibleIndicatorEnable"),
            new ParameterIdentifier("System", "PowerOffVisibleIndicatorEnable"),
            new ParameterIdentifier("System", "PowerOnVisibleIndicatorEnable"),
        };

        /// <summary>
        /// List of parameters ignored by the custom firmware
        /// </summary>
        private static readonly IEnumerable<ParameterIdentifier> _ignoredByCustomDeviceParameters = new List<ParameterIdentifier>
        {
            Mda.VentId,
        };
    }
}

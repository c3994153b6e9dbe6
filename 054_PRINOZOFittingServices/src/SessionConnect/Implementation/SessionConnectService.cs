/*
 * Copies the settings of a source hearing aid into the aid whose features are injected into this
 * service. CopySettingsFrom serializes the source and removes parameters that this aid keeps for
 * itself: the fixed lists, per-slot BLE accessory entries, custom-device entries and, unless the
 * copy is allowed, the pairing address. It converts what remains through this aid's
 * electroacoustic model and deserializes it into this aid. The whole copy runs inside three nested
 * scopes: listener transactions, a serialization transaction and a suppressor for model-changed
 * events. Indicator voice phrases are read before the overwrite and handed back after it, and
 * fitting formula options are transferred last.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Logging;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

namespace PRINOZO.Fitting.Services.SessionConnect.Implementation
{
    /// <summary>
    /// SessionConnectServiceFactory creates this class whenever the firmware platform's IsPiccolo()
    /// is false.
    /// </summary>
    public class SessionConnectService : ISessionConnectService
    {
        /// <summary>
        /// Fields marked NeedsDependency are not assigned anywhere in this class. The code treats
        /// those with Required = false as possibly null and checks them before use.
        /// </summary>
        [NeedsDependency]
        private readonly IModelingResponseService _modelResponseService;
        [NeedsDependency]
        private readonly ISerializationTransactionFactory _serializationTransactionFactory;
        [NeedsDependency]
        private readonly ISerializationOrchestrator _serializationOrchestrator;
        [NeedsDependency]
        private readonly IElectroAcousticModel _electroAcousticModel;
        [NeedsDependency]
        private readonly IHearingAidConfiguration _hearingAidConfiguration;
        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        [NeedsDependency]
        private readonly IIndicatorsFeatureInternal _indicatorsFeature;
        /// <summary>
        /// Optional. CopySettingsFrom reads it through ?. and adds BLE accessory entries only when
        /// both it and its BleAccessories are non-null.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IAccessoriesFeature _accessoriesFeature;
        /// <summary>
        /// Optional. Fitting formula options are transferred only when this field and the source
        /// aid's component are both non-null.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IFittingFormulaOptions _fittingFormulaOptions;
        /// <summary>
        /// Each listener starts its own transaction in BeginSessionConnectTransaction, and a null
        /// sequence is tolerated there.
        /// </summary>
        [NeedsDependency]
        private readonly IEnumerable<ISessionConnectListener> _sessionConnectListeners;
        /// <summary>
        /// These parameters are removed from the serialized source before deserializing, so this
        /// aid keeps its own values for them. An entry with an index names one element of an
        /// indexed parameter: FeedbackCancellerEnable, FeedbackCancellerAdaptationEnable and
        /// FBCOPMARPlusEnable each list indices 0 through 5. CopySettingsFrom copies this list with
        /// ToList before adding per-call entries, so the static list itself is never changed.
        /// </summary>
        private static readonly IEnumerable<ParameterIdentifier> _aidIsKingParameters = new List<ParameterIdentifier>
        {
            new ParameterIdentifier("FBCMSGOmniOn"),
            new ParameterIdentifier("FBCMSGOmniOff"),
            new ParameterIdentifier("FBCMSGDirOn"),
            new ParameterIdentifier("FBCMSGDirOff"),
            new ParameterIdentifier("FBCMSGHFDirOn"),
            new ParameterIdentifier("FBCMSGHFDirOff"),
            new ParameterIdentifier("FBCInitAttempted"),
            new ParameterIdentifier("FBCInitializationComplete"),
            new ParameterIdentifier("FeedbackCancellerAutoDelayEnable"),
            new ParameterIdentifier("FBCInFieldBulkDelayComplete"),
            new ParameterIdentifier("FBCOPMArtifactReduction"),
            new ParameterIdentifier("FeedbackCancellerEnable", 0),
            new ParameterIdentifier("FeedbackCancellerEnable", 1),
            new ParameterIdentifier("FeedbackCancellerEnable", 2),
            new ParameterIdentifier("FeedbackCancellerEnable", 3),
            new ParameterIdentifier("FeedbackCancellerEnable", 4),
            new ParameterIdentifier("FeedbackCancellerEnable", 5),
            new ParameterIdentifier("FeedbackCancellerAdaptationEnable", 0),
            new ParameterIdentifier("FeedbackCancellerAdaptationEnable", 1),
            new ParameterIdentifier("FeedbackCancellerAdaptationEnable", 2),
            new ParameterIdentifier("FeedbackCancellerAdaptationEnable", 3),
            new ParameterIdentifier("FeedbackCancellerAdaptationEnable", 4),
            new ParameterIdentifier("FeedbackCancellerAdaptationEnable", 5),
            new ParameterIdentifier("FBCOPMARPlusEnable", 0),
            new ParameterIdentifier("FBCOPMARPlusEnable", 1),
            new ParameterIdentifier("FBCOPMARPlusEnable", 2),
            new ParameterIdentifier("FBCOPMARPlusEnable", 3),
            new ParameterIdentifier("FBCOPMARPlusEnable", 4),
            new ParameterIdentifier("FBCOPMARPlusEnable", 5),
            new ParameterIdentifier("EngineeringIdentityMDAReleaseVersion"),
            new ParameterIdentifier("EngineeringIdentityMDADevelopmentVersion"),
            new ParameterIdentifier("MDA_EngineeringIdentityIsManufacturable"),
            new ParameterIdentifier("MDA_ManufacturerId"),
            new ParameterIdentifier("MDA_ShellCode"),
            new ParameterIdentifier("MDA_PFS32CompatibleVersion"),
            new ParameterIdentifier("MDA_ModelRevision"),
            new ParameterIdentifier("MDA_EngineeringInstrumentId"),
            new ParameterIdentifier("MDA_HardwareConfiguration"),
            new ParameterIdentifier("MDA_HybridIdPartA"),
            new ParameterIdentifier("MDA_HybridIdPartB"),
            new ParameterIdentifier("MDA_HybridIdPartC"),
            new ParameterIdentifier("AudiologyIdentityMDADevelopmentVersion"),
            new ParameterIdentifier("MDA_ProductFamilyId"),
            new ParameterIdentifier("MDA_ProductLineId"),
            new ParameterIdentifier("MDA_MatrixPeakOutput"),
            new ParameterIdentifier("MDA_MatrixGain"),
            new ParameterIdentifier("MDA_BrandingSoftwareCode"),
            new ParameterIdentifier("MDA_DesignGroupId"),
            new ParameterIdentifier("MDA_StyleId"),
            new ParameterIdentifier("MDA_CircuitFeaturePackageId"),
            new ParameterIdentifier("MDA_CircuitFeaturePackageId2"),
            new ParameterIdentifier("MDA_FitDepth"),
            new ParameterIdentifier("MDA_BrandTimeUnsafe"),
            new ParameterIdentifier("AudiologyIdentityMDAReleaseVersion"),
            new ParameterIdentifier("MDA_AidState"),
            new ParameterIdentifier("MDA_SerialNumber"),
            new ParameterIdentifier("MDA_SerialNumberLength"),
            new ParameterIdentifier("MDA_SerialNumberUnsafe"),
            new ParameterIdentifier("MDA_MatrixSlopeUnsafe"),
            new ParameterIdentifier("MDA_IsBrandedBySuite"),
            new ParameterIdentifier("MDA_IsActiveFeedbackInterceptStateValid"),
            new ParameterIdentifier("MDA_IsDemoUnit"),
            new ParameterIdentifier("MDA_DataLogClearedTime"),
            new ParameterIdentifier("MDA_IsFittedAsBinaural"),
            new ParameterIdentifier("MDA_ReceiverChangeInProgress"),
            new ParameterIdentifier("Nfmi_Id"),
            new ParameterIdentifier("Device_Name"),
            new ParameterIdentifier("HA_ID"),
            new ParameterIdentifier("Other_HA_ID"),
            new ParameterIdentifier("BluetoothMACAddress"),
            new ParameterIdentifier("Other_HA_Bluetooth_Address"),
            new ParameterIdentifier("Memory5_Name"),
            new ParameterIdentifier("Memory6_Name"),
            new ParameterIdentifier("MDA_AllowedToBeReadByAnyZenrovioInspire"),
            new ParameterIdentifier("MDA_AirConductionThresholdSource"),
            new ParameterIdentifier("MDA_AirConductionThresholds"),
            new ParameterIdentifier("MDA_AirConductionThresholdPointTypes"),
            new ParameterIdentifier("MDA_UncomfortableLoudnessLevelSource"),
            new ParameterIdentifier("MDA_UncomfortableLoudnessLevels"),
            new ParameterIdentifier("MDA_BoneConductionThresholdSource"),
            new ParameterIdentifier("MDA_BoneConductionThresholds"),
            new ParameterIdentifier("MDA_BoneConductionThresholdPointTypes"),
            new ParameterIdentifier("MDA_IsRightSideAid"),
            new ParameterIdentifier("MDA_FirmwareUpdateStatus"),
            new ParameterIdentifier("MDA_FittingTime"),
            new ParameterIdentifier("BLE_In_Use_Image"),
            new ParameterIdentifier("BLE_In_Use_Parameters"),
            new ParameterIdentifier("BLE_LPSDP_Wedge_Present"),
            new ParameterIdentifier("Side"),
            new ParameterIdentifier("AidStyle"),
            new ParameterIdentifier("AidType"),
            new ParameterIdentifier("StreamingAutoSwitchEnable"),
            new ParameterIdentifier("DTMFRemoteProgrammingEnable"),
            new ParameterIdentifier("DtmfRemoteProgInitFirstKeyIndex"),
            new ParameterIdentifier("DtmfRemoteProgInitSecondKeyIndex")
        };
        /// <summary>
        /// These five pairing parameters are removed from the source values unless
        /// RemoveDisallowedToCopyParameters decides the pairing address may be copied.
        /// </summary>
        private static readonly IEnumerable<ParameterIdentifier> _pairingAddressParameters = new List<ParameterIdentifier>
        {
            new ParameterIdentifier("MdaPairedAidAddress"),
            new ParameterIdentifier("OtherHearingAidId"),
            new ParameterIdentifier("SurflinkWirelessOtherAidAddress"),
            new ParameterIdentifier("NearFieldMagneticInductionPairedDeviceId"),
            new ParameterIdentifier("Nfmi_PairedDeviceId")
        };
        /// <summary>
        /// Added to the removal list only when the source aid's ProductType is CipherCustom.
        /// </summary>
        private static readonly IEnumerable<ParameterIdentifier> _ignoredByCustomDeviceParameters = new List<ParameterIdentifier>
        {
            new ParameterIdentifier("MDA_VentID")
        };
        private readonly ICategorizedLogger _categorizedLogger;

        public SessionConnectService(Logger logger)
        {
            // Binds log output to this class's category. Within this class it is used only for the
            // pairing-address messages in CopySettingsFrom.
            _categorizedLogger = logger.BindCategory(typeof(SessionConnectService));
        }

        /// <summary>
        /// Copies settings from another hearing aid.
        /// </summary>
        /// <param name="sourceHearingAidController">The source hearing aid controller.</param>
        /// <param name="copyPairingAddressIfPossible">If <c>true</c>, copies the pairing address if possible.</param>
        /// <returns><c>true</c> if the pairing address was copied successfully, otherwise <c>false</c>.</returns>
        public bool CopySettingsFrom(IHearingAidController sourceHearingAidController, bool copyPairingAddressIfPossible)
        {
            // The scopes are disposed in reverse order: first the model-changed suppressor, then
            // the serialization transaction, then the listener transactions.
            using (BeginSessionConnectTransaction())
            using (_serializationTransactionFactory.BeginSerializationTransaction())
            using (_modelResponseService.ModelChangedEventSuppressor.BeginTransaction())
            {
                // The source aid is serialized in full. The removals below edit this collection in
                // place, and only what is left reaches Deserialize.
                var readOnlyModeledInstrumentValues = sourceHearingAidController.VirtualHearingAid.SerializationOrchestrator.Serialize();
                // Takes a fresh copy on each call, so the slot entries added below never reach the
                // static list or later calls.
                var aidIsKingParameters = _aidIsKingParameters.ToList();

                // If the device has BLE paired accessories, the accessory association ID parameters need to be added to the
                // SessionConnect ignore list.
                if (_accessoriesFeature?.BleAccessories != null)
                {
                    // The slot count comes from this aid's accessories feature, not the source's.
                    // Slots are numbered from 1 to AccessorySlotCount inclusive. With 3 slots, i
                    // takes the values 1, 2 and 3, adding 24 identifiers such as
                    // BLE_NVM_AccessoryAssociationDatabase2:AccessoryAssociationCodecId. With 0
                    // slots the loop adds nothing, but PairedDeviceType is still added.
                    for (var i = 1; i < _accessoriesFeature.BleAccessories.AccessorySlotCount + 1; i++)
                    {
                        aidIsKingParameters.Add(new ParameterIdentifier($"BLE_NVM_AccessoryAssociationDatabase{i}:AccessoryAssociationAccessAddress"));
                        aidIsKingParameters.Add(new ParameterIdentifier($"BLE_NVM_AccessoryAssociationDatabase{i}:AccessoryAssociationBdAddress"));
                        aidIsKingParameters.Add(new ParameterIdentifier($"BLE_NVM_AccessoryAssociationDatabase{i}:AccessoryAssociationChannelInfo"));
                        aidIsKingParameters.Add(new ParameterIdentifier($"BLE_NVM_AccessoryAssociationDatabase{i}:AccessoryAssociationCodecId"));
                        aidIsKingParameters.Add(new ParameterIdentifier($"BLE_NVM_AccessoryAssociationDatabase{i}:AccessoryAssociationDeviceIndex"));
                        aidIsKingParameters.Add(new ParameterIdentifier($"BLE_NVM_AccessoryAssociationDatabase{i}:AccessoryAssociationProductId"));
                        aidIsKingParameters.Add(new ParameterIdentifier($"BLE_NVM_AccessoryAssociationDatabase{i}:AccessoryAssociationReserved"));
                        aidIsKingParameters.Add(new ParameterIdentifier($"BLE_NVM_AccessoryAssociationDatabase{i}:AccessoryAssociationTransportVersion"));
                    }

                    aidIsKingParameters.Add(new ParameterIdentifier("PairedDeviceType"));
                }

                // The product type is read from the source aid's configuration, not from this
                // aid's _hearingAidConfiguration.
                if (sourceHearingAidController.VirtualHearingAid.HearingAidConfiguration.ProductType ==
                    ProductType.CipherCustom)
                {
                    aidIsKingParameters.AddRange(_ignoredByCustomDeviceParameters);
                }

                // Pairing parameters are left out of this pass. They are handled separately so
                // that their removal can depend on the caller's flag and on
                // AllowedToCopyPairingAddress.
                RemoveParameters(readOnlyModeledInstrumentValues, aidIsKingParameters);

                // Returns true only when the pairing parameters stay in the values. When it is
                // false, all five pairing identifiers have been removed by this point.
                var copyPairingAddressWasSuccessful = RemoveDisallowedToCopyParameters(readOnlyModeledInstrumentValues, sourceHearingAidController, copyPairingAddressIfPossible);
                // Read from this aid before Deserialize, so it reflects the state before the copy.
                // It is passed back to RestoreDisabledIndicatorVoicePhrases after the copy.
                var voicePhrases = _indicatorsFeature.GetIndicatorVoicePhrases();
                // Conversion uses this aid's electroacoustic model, not the source's.
                var modeledInstrumentValues = readOnlyModeledInstrumentValues.ToModeledValues(_electroAcousticModel);

                // Writes the remaining source values into this aid. Every parameter removed above
                // is absent from this input.
                _serializationOrchestrator.Deserialize(modeledInstrumentValues);

                // Set a flag in the fitting configuration service to mark that we should not prompt again to confirm ConfigurationOptions
                // after Session Connect. Otherwise, the SessionConnect user would be prompted to confirm again after a 'push-to-hearing-aid'
                _fittingConfigurationFeature.AcousticOptionsPromptOccurred = true;
                // Disables the fitting formula conflict check on this aid once the copied values
                // are in place.
                _fittingConfigurationFeature.CheckForFittingFormulaConflict = false;

                if (copyPairingAddressWasSuccessful)
                {
                    try
                    {
                        // Logs the pairing ID both as stored and parsed with base 16. For an ID of
                        // "1A", the message shows hex:1A;dec:26. Convert.ToInt32 throws for text
                        // that is not valid base 16 or does not fit in 32 bits, and any exception
                        // falls back to the shorter message below.
                        _categorizedLogger.Info($"The pairing address is pushed into the {_fittingConfigurationFeature.Side.Position} hearing aid during a session connect [PairAddress = hex:{_fittingConfigurationFeature.WirelessConfiguration.ThisAidIdentity.AidPairingId};dec:{Convert.ToInt32(_fittingConfigurationFeature.WirelessConfiguration.ThisAidIdentity.AidPairingId, 16).ToString(CultureInfo.InvariantCulture)}]");
                    }
                    catch (Exception)
                    {
                        _categorizedLogger.Info("The pairing address is pushed into the hearing aid during a session connect");
                    }
                }

                // Hands back the phrases that were read before Deserialize ran.
                _indicatorsFeature.RestoreDisabledIndicatorVoicePhrases(voicePhrases);
                // Runs while all three scopes are still open, after the parameter copy.
                TransferFittingFormulaOptionsSettings(sourceHearingAidController);

                // The return happens inside the using block, so all three scopes are disposed
                // before the caller receives the result.
                return copyPairingAddressWasSuccessful;
            }
        }

        /// <summary>
        /// Removes each listed identifier from the passed collection in place. Contains is checked
        /// first, so identifiers missing from the source are skipped. A duplicate in the list
        /// causes no extra work, because its second Contains returns false.
        /// </summary>
        private static void RemoveParameters(ReadOnlyModeledInstrumentValues rmiv, IEnumerable<ParameterIdentifier> ignoredParameters)
        {
            foreach (var ignoreParameter in ignoredParameters)
            {
                if (rmiv.Contains(ignoreParameter))
                    rmiv.Remove(ignoreParameter);
            }
        }

        /// <summary>
        /// Removes disallowed parameters to copy from <see cref="ReadOnlyModeledInstrumentValues"/> parameters for the SessionConnect command to not to over-write
        /// on the virtual hearing aid during SessionConnect.
        /// </summary>
        /// <param name="rmiv">Readonly Modeled instrument values parameters.</param>
        /// <param name="sourceHearingAidController">The source hearing aid controller.</param>
        /// <param name="copyPairingAddressIfPossible">If <c>true</c>, copies the pairing address if possible.</param>
        /// <returns><c>true</c> if the pairing address was copied successfully, otherwise <c>false</c>.</returns>
        private bool RemoveDisallowedToCopyParameters(ReadOnlyModeledInstrumentValues rmiv, IHearingAidController sourceHearingAidController, bool copyPairingAddressIfPossible)
        {
            // The && short-circuits. When the caller passes false, AllowedToCopyPairingAddress is
            // not called, and the pairing parameters are removed.
            var allowedToCopy = copyPairingAddressIfPossible && AllowedToCopyPairingAddress(sourceHearingAidController);
            if (!allowedToCopy)
                RemoveParameters(rmiv, _pairingAddressParameters);

            return allowedToCopy;
        }

        /// <summary>
        /// Accepts the copy only if each check passes, in this order: the source is non-null, both
        /// aids have TapExtensionSupport, both pairing IDs are non-null and ordinally equal, the
        /// serial numbers match, the source is paired and this aid is not. For example, IDs "1A"
        /// and "1A" with the same serial, a paired source and an unpaired target give true. The
        /// same case with an already paired target gives false.
        /// </summary>
        private bool AllowedToCopyPairingAddress(IHearingAidController sourceHearingAidController)
        {
            // Both sides must support tap extension.
            if (sourceHearingAidController == null || !sourceHearingAidController.VirtualHearingAid.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.TapExtensionSupport) || !_hearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.TapExtensionSupport))
                return false;

            // The source's pairing ID, serial number and pairing state all come from its own
            // fitting configuration component.
            var sourceFittingConfigurationFeature = sourceHearingAidController.GetComponent<IFittingConfigurationFeature>();
            var sourcePairID = sourceFittingConfigurationFeature.WirelessConfiguration.ThisAidIdentity.AidPairingId;
            var targetPairID = _fittingConfigurationFeature.WirelessConfiguration.ThisAidIdentity.AidPairingId;

            // Pairing IDs are null when uninitialized.
            if (sourcePairID == null
                || targetPairID == null
                || !String.Equals(sourcePairID, targetPairID, StringComparison.Ordinal))
                return false;

            // Uses an ordinal comparison, under which two null serial numbers count as equal in
            // String.Equals.
            var sameSerialNumber = String.Equals(sourceFittingConfigurationFeature.SerialNumber, _fittingConfigurationFeature.SerialNumber, StringComparison.Ordinal);
            if (!sameSerialNumber)
                return false;

            // The pairing address is only copied from a paired source aid.
            if (!sourceFittingConfigurationFeature.WirelessConfiguration.IsAidPaired())
                return false;

            // If the target aid is already paired, its pairing information is kept.
            var targetAidCurrentlyPaired = _fittingConfigurationFeature.WirelessConfiguration.IsAidPaired();
            if (targetAidCurrentlyPaired)
                return false;

            return true;
        }

        /// <summary>
        /// Transfer Fitting Formula Options Feature settings from the Source VirtualHearingAid Instance to the Target VirtualHearingAid Instance.
        /// </summary>
        /// <param name="sourceHearingAidController">The source hearing aid controller.</param>
        private void TransferFittingFormulaOptionsSettings(IHearingAidController sourceHearingAidController)
        {
            // GetComponent is called even when this aid's own options are null, so the null checks
            // below guard both sides.
            var sourceFittingFormulaOptions = sourceHearingAidController.GetComponent<IFittingFormulaOptions>();

            // the fitting formula options features are optional and may be null.
            if (_fittingFormulaOptions != null && sourceFittingFormulaOptions != null)
            {
                // The settings are transferred by serializing the source component and
                // deserializing the result into this aid's component.
                var serializedFittingFormulaOptions = sourceFittingFormulaOptions.Serialize();
                _fittingFormulaOptions.Deserialize(serializedFittingFormulaOptions);
            }
        }

        /// <summary>
        /// Begins the session connect transaction.
        /// </summary>
        private IDisposable BeginSessionConnectTransaction()
        {
            // ToArray begins every listener's transaction now, in listener order. Without it,
            // Select would run lazily and begin the transactions only when the returned object is
            // disposed. If the listener sequence is null, the array is null and disposal does
            // nothing.
            var internalTransactions = _sessionConnectListeners?.Select(x => x.BeginSessionConnectTransaction()).ToArray();

            // Disposing the returned object ends the listener transactions in the order they
            // began. A null transaction returned by a listener is skipped.
            return new DisposableTransaction(() =>
            {
                if (internalTransactions != null)
                {
                    foreach (var disposable in internalTransactions)
                    {
                        disposable?.Dispose();
                    }
                }
            });
        }
    }
}

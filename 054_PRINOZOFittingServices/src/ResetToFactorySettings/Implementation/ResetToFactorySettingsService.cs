using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Serialization;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.DataLog;
using PRINOZO.Fitting.Services.Framework.Discovery;
using PRINOZO.Fitting.Services.SelfCheck;
using PRINOZO.Fitting.Services.SpeechLanguageLoading;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.DataLog;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.CalteVo.FirmwareServices.BroadcastAccessories;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using PRINOZO.VirtualFitting.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.EmergencyManagement;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation.Enums;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.Features.PresetEnabled.Implementation;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Discovery;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;
using PRINOZO.VirtualFitting.Services.BestFit;
using PRINOZO.VirtualFitting.Services.Framework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PRINOZO.Fitting.Services.ResetToFactorySettings.Implementation
{
    public class ResetToFactorySettingsService : IResetToFactorySettingsService
    {
        private const int BleAccessoryAssociationGroupId = 110;

        private static ResetToFactorySettingsService _common;

        public static IResetToFactorySettingsService Common => ThreadSafe.LazyInit<ResetToFactorySettingsService>(ref _common);

        public event EventHandler<ResetToFactorySettingsProgressEventArgs> ProgressChanged;

        /// <summary>On Yellowstone, the LPI context files aren't supported until we get to LPI version 2.4... LPI version 2.4 corresponds
        /// to firmware configuration version 20.1.3.2147483647, so let's make sure we don't try to call RefreshAllContextsV1() to an aid
        /// older than that version.</summary>
        private static readonly FirmwareConfigurationVersion s_23_Yellowstone_MaxFirmwareConfigVersion = new FirmwareConfigurationVersion(20, 1, 3, int.MaxValue, int.MaxValue);

        /// <summary>
        ///     This method resets the aid to its factory shipping settings while preserving device specific data.
        /// </summary>
        /// <param name="deviceConnection">an open connection to the aid.</param>
        /// <param name="firmwareControl">an open FirmwareControl based on deviceConnection. ResetToFactory will dispose of this.</param>
        /// <param name="repositoryContainer">the o.g. RepositoryContainer</param>
        /// <param name="commonDataPath">an o.g. CommonDataPath object.</param>
        /// <param name="patientData">contains the patient's age and gender.</param>
        /// <param name="logger">the logger.</param>
        /// <param name="applicationCache">the o.g. IApplicationCache object, if any.</param>
        /// <param name="firmwareControlFactory">Factory to create FirmwareControl objects.  The common factory is used if not supplied.</param>
        /// <param name="hearingAidControllerFactory">Factory to create HearingAidController objects.  The common factory is used if not supplied.</param>
        /// <param name="firmwareProtocolFactory">Factory to create FirmwareProtocol objects.  The common factory is used if not supplied.</param>
        /// <param name="mdaParameterProvider">optional</param>
        /// <param name="thresholdKneepointParameterNameProviderOverride">optional</param>
        /// <param name="thresholdParameterValueProviderOverride">optional</param>
        /// <param name="identifyCommandFactoryOverride">optional</param>
        /// <param name="eaModelDiscoveryMechanism">optional</param>
        /// <param name="hearingAidConfigurationFactoryOverride">optional</param>
        /// <returns>A newly initialized HearingAidController</returns>
        public async Task<IHearingAidController> ResetToFactorySettingsAsync(
            IDeviceConnection deviceConnection,
            IFirmwareControl firmwareControl,
            RepositoryContainer repositoryContainer,
            ICommonDataPath commonDataPath,
            IPatientData patientData,
            Logger logger,
            IApplicationCache? applicationCache = null,
            IFirmwareControlFactory? firmwareControlFactory = null,
            IHearingAidControllerFactory? hearingAidControllerFactory = null,
            PRINOZO.FCP.Protocols.IFirmwareProtocolFactory? firmwareProtocolFactory = null,
            IResetToFactoryMdaParameterProvider? mdaParameterProvider = null,
            IThresholdKneepointParameterNameProvider? thresholdKneepointParameterNameProviderOverride = null,
            IInitialParameterValueProvider? thresholdParameterValueProviderOverride = null,
            FCP.Protocols.IIdentifyCommandFactory? identifyCommandFactoryOverride = null,
            ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext>? eaModelDiscoveryMechanism = null,
            IHearingAidConfigurationFactory? hearingAidConfigurationFactoryOverride = null)
        {
            deviceConnection.ThrowIfNull(nameof(deviceConnection));
            firmwareControl.ThrowIfNull(nameof(firmwareControl));
            repositoryContainer.ThrowIfNull(nameof(repositoryContainer));
            patientData.ThrowIfNull(nameof(patientData));

            ICategorizedLogger catLogger = logger.ThrowIfNull(nameof(logger)).BindCategory();

            ExtendCategorizedLogger.Info(catLogger, "--------------------------------------------------");
            ExtendCategorizedLogger.Info(catLogger, "Reset to Factory Starting");
            ExtendCategorizedLogger.Info(catLogger, "--------------------------------------------------");

            // Get firmware configuration version once
            FirmwareConfigurationVersion fcv = await firmwareControl.Protocol.GetFirmwareConfigVersionAsync().ConfigureAwait(false);

            bool isPiccolo = fcv.FirmwarePlatform.IsPiccolo();

            ILogicalFirmwareMetadata piccoloFirmwareMetadata = null;

            if (isPiccolo)
            {
                // FirmwareMetadata is already embedded in the LpiConfiguration and is therefore already available to firmwareControl via GetComponent()
                var lpiLogicalParameterAccess = firmwareControl.GetComponent<PRINOZO.FCP.Parameters.LogicalAccess.ILogicalParameterAccessAndConfiguration>();
                piccoloFirmwareMetadata = lpiLogicalParameterAccess.Configuration.FirmwareMetadata;
            }

            IResetToFactoryMdaParameterProvider mdaParamProvider =
                mdaParameterProvider ?? new ResetToFactoryMdaParameterProvider(isPiccolo);

            IMarketedHearingAidConfiguration oldMarketedHearingAidConfiguration =
                GetMarketedHearingAidConfiguration(firmwareControl, repositoryContainer, applicationCache);


            // The side comes from the configuration read before the reset and is reported with
            // every progress event.
            Side side = oldMarketedHearingAidConfiguration.Side;

            ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Current config: " + side + " " + oldMarketedHearingAidConfiguration.ProductProfile + " " + oldMarketedHearingAidConfiguration.Tier + " " + oldMarketedHearingAidConfiguration.Style + " " + oldMarketedHearingAidConfiguration.Matrix);

            FireProgressChanged(ResetToFactorySettingsProgress.RebrandingDevice, side);

            //devices that are unprovisioned (never been programmed) are not bonded and will not gracefully disconnect, so if we have to disconnect at any point after we write the shipping parameters we will not be
            //   able to connect back on because the pin info will have been changed and we will not be able to push the correct pin to the aid.  so we set the IsResetSettingsInProgress
            //   parameter to true on the aid. that way, when we try to connect back to the aid after resetting it will know to use the default pin value. 
            ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Setting IsResetSettingsInProgress to true");
            IDigitalParameterAccess digitalParameterAccess = firmwareControl.GetComponent<IDigitalParameterAccess>();
            // The in-progress flag is written and committed before anything else changes. Once the
            // shipping parameters replace the pin information, a disconnected, unprovisioned aid
            // can only be reconnected through the default pin that this flag enables.
            digitalParameterAccess.WriteValues(new DigitalInstrumentValues { { mdaParamProvider.IsResetSettingsInProgress, true } }, MirroredParameterOption.MirrorAndLock, true);
            await digitalParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

            //refresh contexts can cause a disconnect on apollo 6.1.2 and before.  so we only send it if we are going to connect back over privacy as in 6.1.3 and beyond this is desired.
            if (isPiccolo && oldMarketedHearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.Privacy) && fcv > s_23_Yellowstone_MaxFirmwareConfigVersion)
            {
                await firmwareControl.Piccolo.Services.Programming.Lpi.RefreshContextsV1
                    .RefreshAllContextsAsync()
                    .ConfigureAwait(false);
            }

            int manufacturingVariationPackageId = 0;

            if (isPiccolo)
            {
                // The package ID is read verified from the device. It stays 0 on non-Piccolo aids,
                // and 0 disables the variation lookups below.
                manufacturingVariationPackageId = await digitalParameterAccess.ReadValueAsync<int>(
                    Mda.ManufacturingVariationPackageId, true, true).ConfigureAwait(false);
                ExtendCategorizedLogger.Debug(catLogger, $"Manufacturing variation package ID: {manufacturingVariationPackageId}");
            }

            // After making changes to any parameter, use the MirroredParameterOption.MirrorAndLock option to prevent the firmware from
            // either (a) running mirroring calls after writing the parameter, or (b) overwriting the fitting application's specified
            // parameter value with a firmware-based default. (For complete details see IDigitalParameterAccess.WriteValues)
            ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Muting aid");

            // This stays null when no mute component exists. The mute state is then neither
            // changed at the end nor restored.
            bool? isMutedStatus = null;
            var mutedToggleStatus = firmwareControl?.Piccolo?.VirtualCommands?.Mute
                                    ?? firmwareControl?.GetComponent<IMutedStatusToggle>();
            if (mutedToggleStatus != null)
            {
                // The original mute state is saved before muting so it can be reapplied on the new
                // firmware control.
                bool isMuted = await mutedToggleStatus.IsMutedAsync().ConfigureAwait(false);
                isMutedStatus = isMuted;
                await mutedToggleStatus.SetMuteStatusAsync(true).ConfigureAwait(false);
            }

            // Reset matrix to device default if the device type is Standard Product.
            int hearingAidConfigurationId = await UpdateMatrixAsync(oldMarketedHearingAidConfiguration, digitalParameterAccess, repositoryContainer, catLogger, isPiccolo).ConfigureAwait(false);

            ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Retrieving shipping parameters");
            IHearingAidConfiguration hearingAidConfiguration =
                CreateHearingAidConfiguration(
                    repositoryContainer, oldMarketedHearingAidConfiguration, hearingAidConfigurationId, hearingAidConfigurationFactoryOverride);

            IParameterSetProvider parameterSetProvider = repositoryContainer.GetRepository<IParameterSetProvider>();
            IAnchoredInstrumentElementValues anchoredValues =
                parameterSetProvider.GetShippingParameterValues(hearingAidConfiguration, fcv, manufacturingVariationPackageId);

            // The shipping values are split into two disjoint sets. The set that depends on the EA
            // model is held back and written later, against the simulated aid's model. The
            // remaining set is written now, against the current aid's model.
            IAnchoredInstrumentElementValues anchoredValuesDependsOnEaModel = anchoredValues.Map(
                x => ResetToFactoryParameterPreserver.GetParametersByEaModelDependency(x, fcv, true)
            );

            // This reassigns anchoredValues to the part that does not depend on the EA model. From
            // here on, only the held-back set contains the model-dependent parameters.
            anchoredValues = anchoredValues.Map(
                x => ResetToFactoryParameterPreserver.GetParametersByEaModelDependency(x, fcv, false)
            );

            ShellCode shellCode = oldMarketedHearingAidConfiguration.ShellCode;
            bool isStandardProduct = shellCode.ToProductType() == ProductType.SoundTip;
            IPatientData patientDataResetToFactory = new PatientData(new DateTime(1935, 1, 8), Gender.Male);

            // A SoundTip product uses environment 0. Every other product type uses environment 3.
            int visEnvironmentId = isStandardProduct ? 0 : 3;
            ITargetPreferences targetPreferencesResetToFactory = new TargetPreferences(visEnvironmentId, 25);

            IHearingAidControllerFactory hacFactory = hearingAidControllerFactory ?? HearingAidControllerFactory.Common;

            // A hearing aid configuration key and a manufacturing variation package Id are provided in order to help
            // create an appropriate default MDA value provider, so make sure we use the same configuration and package Id
            // that we used in the reset to factory process.

            VirtualHearingAidFactory fullVirtualHearingAidFactory = new VirtualHearingAidFactory(
                commonDataPath, repositoryContainer, eaModelDiscoveryMechanism: eaModelDiscoveryMechanism);

            // Use the aid's EA model, or the one of a simulated aid if the aid has none
            IElectroAcousticModel eaModel = firmwareControl.GetComponent<IElectroAcousticModel>();
            IHearingAidController hearingAid = null;
            // When the aid exposes no EA model, a simulated controller supplies one for the value
            // conversion, and that controller is disposed after the shipping write.
            if (eaModel == null)
            {
                hearingAid = hacFactory.CreateForSimulation(
                    hearingAidConfiguration.ToHearingAidConfigurationKey(),
                    commonDataPath,
                    fullVirtualHearingAidFactory,
                    CreateMdaValueProvider(commonDataPath, catLogger),
                    patientDataResetToFactory,
                    targetPreferencesResetToFactory,
                    new InstrumentValueTranslatorFactory(),
                    manufacturingVariationPackageId: manufacturingVariationPackageId);

                eaModel = hearingAid.VirtualHearingAid.ElectroAcousticModel;
            }

            // NonSerializableParameterWanted:manufacturingVariationPackageId
            IReadOnlyCollection<ParameterIdentifier> additionalVariationAffectedParameters = null;

            if (isPiccolo)
            {
                IManufacturingVariationDataProvider variationDataProvider = repositoryContainer.GetRepositoryOrThrowIfMissing<IManufacturingVariationDataProvider>();

                // Only a positive package ID is looked up, so 0 leaves
                // additionalVariationAffectedParameters null.
                if (manufacturingVariationPackageId > 0)
                {
                    var (variationDataParameters, isVariationPackageKnown)
                        = variationDataProvider.GetIsVariationPackageSupportedAndAffectedParameters(
                            hearingAidConfiguration,
                            manufacturingVariationPackageId);

                    additionalVariationAffectedParameters = variationDataParameters;

                    // If variation package ID isn't valid for this aidConfigID, that probably isn't anything to worry
                    // about because we may not have recompiled variations content against everything; we could replace
                    // it with the matrix default variation pacakge ID, but that seems aggressive and in the event of a
                    // firmware bug, might cause issues.

                    if (!isVariationPackageKnown)
                    {
                        // The builder starts at 16 characters per affected parameter as a rough
                        // capacity. For example, 10 parameters reserve 160.
                        StringBuilder affectedParametersBuilder = new StringBuilder(
                            $"The aid's manufacturing variation package ID {manufacturingVariationPackageId} isn't known to be valid for {hearingAidConfiguration}, affected parameters will be preserved.",
                            additionalVariationAffectedParameters.Count * 16);

                        foreach (ParameterIdentifier param in additionalVariationAffectedParameters)
                        {
                            affectedParametersBuilder.AppendLine(param.ToString());
                        }

                        ExtendCategorizedLogger.Debug(
                            catLogger,
                            $"Variation package affected parameters that are preservation candidates:{Environment.NewLine}\t {affectedParametersBuilder}");
                    }
                }
            }

            // Copy the shipping parameter values into the aid's parameter set
            ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Writing digital parameters");

            bool isCrosTransmitter = oldMarketedHearingAidConfiguration.CrosDeviceType == CrosDeviceType.Transmitter;

            // The pipeline converts the values to digital and then to modeled form, drops every
            // parameter that must survive the reset, and converts back to digital. The result is
            // what overwrites the aid, so a preserved parameter left in it would be lost.
            var anchoredFilteredValues = anchoredValues
                                           .ToDigitalValues(digitalParameterAccess, eaModel)
                                           .ToModeledValues(eaModel)
                                           .Map(instrumentVals =>
                                                    ResetToFactoryParameterPreserver.RemoveParametersThatNeedToBePreserved(
                                                        isPiccolo,
                                                        isCrosTransmitter,
                                                        instrumentVals,
                                                        digitalParameterAccess.AvailableSimpleParameterNames.AsReadOnlyCollection(),
                                                        piccoloFirmwareMetadata,
                                                        additionalVariationAffectedParameters))
                                           .ToDigitalValues();

            //TRFQ seems safe to do with all boot strap aids, but only having it be piccolo only, but only on aids that have a cros device type only for now to minimize chance for regressions.
            ParameterIdentifier wiCrosDeviceTypePid = new ParameterIdentifier("System", "WiCrosDeviceType");
            // On a Piccolo CROS transmitter, the shipping WiCrosDeviceType value is not written,
            // so the aid keeps its current one.
            if (isPiccolo && isCrosTransmitter && anchoredFilteredValues.Contains(wiCrosDeviceTypePid))
            {
                anchoredFilteredValues.Remove(wiCrosDeviceTypePid);
            }

            // This must run after filtering and before WriteValues, because it edits the
            // dictionary that is about to be written.
            LowEnergyPrivacyWorkaround(fcv, isPiccolo, digitalParameterAccess, anchoredFilteredValues);
            digitalParameterAccess.WriteValues(anchoredFilteredValues, MirroredParameterOption.MirrorAndLock, false);
            await digitalParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

            FirmwareControlCreationData firmwareControlCreationData =
                firmwareControl.GetComponent<FirmwareControlCreationData>();

            ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Disposing old FirmwareControl");

            // Delay dispose until normal shipping parameters have been written to device
            firmwareControl.Dispose();
            // The temporary simulated controller was only needed for its EA model during the
            // conversion above. It is null when the aid supplied its own model.
            hearingAid?.Dispose();

            IProtocol protocol = null;
            IFirmwareControl firmwareControlNew = null;
            IHearingAidController simulatedHearingAidController = null;
            IHearingAidController liveHearingAidController = null;

            try
            {
                // Create a new protocol using the same deviceconnection to avoid firmware/connection issues
                ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Creating new protocol");

                // The application ID is identified again on the same connection, because the
                // protocol is rebuilt from scratch after the shipping write.
                int applicationId =
                    await deviceConnection.IdentifyApplicationIdAsync(catLogger, identifyCommandFactoryOverride).ConfigureAwait(false);

                protocol =
                    await (firmwareProtocolFactory ?? FirmwareProtocolFactory.Common)
                        .CreateProtocolAsync(
                            deviceConnection,
                            applicationId,
                            ZenrovioBleUuids.PiccoloAccessPoint1CharacteristicUuid,
                            false,
                            logger: catLogger).ConfigureAwait(false);

                // We are now creating the new live aid. No need to call IFirmwareControl.ReleaseProtocol() in this case.

                // Do not add any custom services to the new FC object--there are none on the shipping aid
                ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Creating FirmwareControl from new aid state");
                // The new firmware control is built from the creation data captured before the old
                // one was disposed, paired with the new protocol.
                firmwareControlNew = firmwareControlCreationData.ToFirmwareControl(
                    protocol,
                    firmwareControlFactory ?? FirmwareControlFactory.Common);

                FireProgressChanged(ResetToFactorySettingsProgress.RestoringSavedSettings, side);

                // We use simulation to preserve the MDA content
                ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Creating Simulated HearingAidController from new aid state");
                // This simulated aid uses the configuration derived after any matrix change and
                // the same firmware configuration version. Like the first simulation, it is
                // given the variation package ID.
                simulatedHearingAidController = hacFactory.CreateForSimulation(
                    hearingAidConfiguration.ToHearingAidConfigurationKey(),
                    commonDataPath,
                    fullVirtualHearingAidFactory,
                    CreateMdaValueProvider(commonDataPath, catLogger),
                    patientDataResetToFactory,
                    targetPreferencesResetToFactory,
                    new InstrumentValueTranslatorFactory(),
                    firmwareConfigurationVersion: fcv,
                    manufacturingVariationPackageId: manufacturingVariationPackageId);

                digitalParameterAccess = firmwareControlNew.GetComponent<IDigitalParameterAccess>();

                // Preserve a few digital parameters values in the simulated hearing aid
                IReadOnlyCollection<ParameterIdentifier> parametersPreserved = ResetToFactoryParameterPreserver.ParametersThatNeedToBePreserved(
                    isPiccolo,
                    isCrosTransmitter,
                    digitalParameterAccess.AvailableSimpleParameterNames.AsReadOnlyCollection(),
                    piccoloFirmwareMetadata,
                    additionalVariationAffectedParameters);

                IReadOnlyList<ParameterIdentifier> mdaParametersPreserved = mdaParamProvider.GetMdaParametersToBePreserved(shellCode);

                IEnumerable<ParameterIdentifier> allParametersToPreserve = parametersPreserved.Concat(mdaParametersPreserved);

                // The preserved parameters are read from the device as it stands after the
                // shipping write. Values removed from that write therefore still hold their
                // pre-reset values.
                DigitalInstrumentValues retainedValues = digitalParameterAccess.ReadValues(allParametersToPreserve, true, true);
                // Loading the preserved values into the simulation makes later serialization start
                // from them rather than from shipping defaults.
                simulatedHearingAidController.VirtualHearingAid.SerializationOrchestrator.Deserialize(retainedValues
                                                                                                          .ToModeledValues(simulatedHearingAidController.VirtualHearingAid.ElectroAcousticModel));

                // Now write default MDA param values,
                // especially the ones that are rewritten by the device but may be broken
                // by the custom shipping mda parameter set
                DigitalInstrumentValues defaultMdaValues = mdaParamProvider.GetDefaultMdaParameters(
                    shellCode,
                    digitalParameterAccess);

                IReadOnlyList<double> streamShapingVector;
                IReadOnlyList<double> micShapingVector;
                // Listener transactions stay open for all writes to the simulated aid and are
                // closed when it has been serialized and disposed.
                using (BeginResetToFactorySettingsTransaction(simulatedHearingAidController))
                {
                    // The default value for this parameter is dropped for CROS transmitters, so
                    // the device's own value is not overwritten.
                    if (isCrosTransmitter && defaultMdaValues.ContainsKey("MDA_CROS/BiCROSDeviceType"))
                    {
                        defaultMdaValues.Remove("MDA_CROS/BiCROSDeviceType");    // This parameter is hardcoded in firmware...
                    }

                    ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Writing default MDA values, 1st time");
                    digitalParameterAccess.WriteValues(defaultMdaValues, MirroredParameterOption.MirrorAndLock, true);

                    ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Deserializing acoustic parameters");
                    IElectroAcousticModel eaModel2 = simulatedHearingAidController.VirtualHearingAid.ElectroAcousticModel;
                    ModeledInstrumentValues modeledInstrumentValues = anchoredValuesDependsOnEaModel
                                                                        .ToDigitalValues(digitalParameterAccess, eaModel2)
                                                                        .ToModeledValues(eaModel2)
                                                                        .Map(instrumentVals =>
                                                                                 ResetToFactoryParameterPreserver.RemoveParametersThatNeedToBePreserved(
                                                                                     isPiccolo,
                                                                                     isCrosTransmitter,
                                                                                     instrumentVals,
                                                                                     digitalParameterAccess.AvailableSimpleParameterNames.AsReadOnlyCollection(),
                                                                                     piccoloFirmwareMetadata));

                    DigitalInstrumentValues anchoredValuesDependsOnEaModeltmp = modeledInstrumentValues
                                                                                .ToDigitalValues();

                    // The held-back model-dependent values are converted through the simulated
                    // aid's EA model, because the live model may differ.
                    digitalParameterAccess.WriteValues(anchoredValuesDependsOnEaModeltmp,
                                                       MirroredParameterOption.MirrorAndLock, true);

                    ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Setting Features back to defaults");

                    // NOTE: Device specific setting should be applied to Anchored Advanced parameters
                    // If it is applied to Advanced parameters, resulting values are overwritten by Anchored default values.
                    InitializeSimulatedHearingAid(
                        simulatedHearingAidController,
                        isStandardProduct,
                        side,
                        catLogger,
                        isPiccolo,
                        thresholdKneepointParameterNameProviderOverride,
                        thresholdParameterValueProviderOverride);

                    InitializeRemoteProgramming(digitalParameterAccess, isPiccolo);

                    // Update values that depend on changes above
                    DigitalInstrumentValues serializedLiveValues = simulatedHearingAidController.VirtualHearingAid.SerializationOrchestrator.Serialize(false).ToDigitalValues();
                    // Serialize(false) exports the simulated aid's state after feature
                    // initialization, so values derived from the changes above reach the device.
                    digitalParameterAccess.WriteValues(serializedLiveValues, MirroredParameterOption.MirrorAndLock, false);

                    // Put back the preserved E/E parameters so they cannot be overwritten by acoustic update.
                    digitalParameterAccess.WriteValues(retainedValues, MirroredParameterOption.MirrorAndLock, true);

                    await digitalParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

                    // The shaping vectors are captured from the simulation before it is disposed.
                    // They are applied to the live aid at the end, after its own initialization.
                    var audioInputAccess = simulatedHearingAidController?.GetComponent<IAudioInputFeature>() as IAudioInputAccess;

                    streamShapingVector = audioInputAccess?.GetStreamShapingVector();
                    micShapingVector = audioInputAccess?.GetMicShapingVector();

                    // The simulation is disposed inside the using block, so its listener
                    // transactions close after it. The finally block disposes it again, whether or
                    // not the reset succeeds.
                    simulatedHearingAidController.Dispose();
                }

                // Create a new (live) HearingAidController configured according to the new firmware control
                ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Creating Live HearingAidController from aid state");
                liveHearingAidController = hacFactory.CreateForLiveAid(
                    firmwareControlNew,
                    fullVirtualHearingAidFactory,
                    patientDataResetToFactory,
                    targetPreferencesResetToFactory);
                // This forces the applied maximum volume to refresh for the new firmware control
                // before any feature changes are committed.
                InitializeMaximumAppliedVolume(liveHearingAidController);

                using (BeginResetToFactorySettingsTransaction(liveHearingAidController))
                {
                    FireProgressChanged(ResetToFactorySettingsProgress.FinalProgrammingInstrument, side);

                    // Initialize advanced parameters specific for live aid after mirroring
                    await InitializeLiveHearingAidAsync(
                        liveHearingAidController, isStandardProduct, mdaParamProvider, catLogger, isPiccolo).ConfigureAwait(false);

                    // Feature changes from the live initialization are committed before pairings
                    // are cleared. See the ordering rules above.
                    await liveHearingAidController.CommitFeatureChangesAsync(false).ConfigureAwait(false);

                    // After everything is written and committed, clear bond keys and accessory associations.
                    // This has to be done AFTER calling CommitFeatureChangesAsync() since CommitFeatureChangesAsync() might overwrite the wrong bond keys onto the device.
                    // This has to be done AFTER calling FeedbackCancellationInitializationService.ClearFeedbackCancellationSettingsAsync() since ClearFeedbackCancellationSettingsAsync() overwrites the bond keys.
                    // If there is a scenario where we need to do this before CommitFeatureChangesAsync(), we will only need to do this the first time we call CommitFeatureChangesAsync.
                    ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Clearing pairings");

                    // Bond keys and accessory associations are cleared only after
                    // CommitFeatureChangesAsync and after the feedback-cancellation reset in
                    // InitializeLiveHearingAidAsync. Both of those can write bond keys back onto
                    // the device, so clearing earlier would be undone.
                    await this.ClearBleBondKeysAndAccessoryAssociationsAsync(liveHearingAidController, catLogger).ConfigureAwait(false);

                    ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Clearing SelfCheck data");
                    await ClearSelfCheckDataAsync(liveHearingAidController).ConfigureAwait(false);

                    // Write default MDA again, in case it has been overwritten after the initialization above
                    ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Writing default MDA values, 2nd time");
                    // This repeats the first default MDA write because the feature initialization
                    // and commits since then may have overwritten those values. It is committed
                    // together with the IsResetSettingsInProgress flag further down.
                    digitalParameterAccess.WriteValues(defaultMdaValues, MirroredParameterOption.MirrorAndLock, true);
                    ExtendCategorizedLogger.Debug(catLogger, ToMdaValues(defaultMdaValues));

                    await InitializeDataLogAsync(liveHearingAidController).ConfigureAwait(false);

                    await UpdateIndicatorPhraseDataIfNecessaryAsync(liveHearingAidController).ConfigureAwait(false);

                    ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Setting IsResetSettingsInProgress back to false");
                    // The flag is cleared only after every other write has been queued. If the
                    // reset fails before this point, the flag stays true on the aid, so the next
                    // connection still uses the default pin.
                    digitalParameterAccess.WriteValues(new DigitalInstrumentValues { { mdaParamProvider.IsResetSettingsInProgress, false } }, MirroredParameterOption.MirrorAndLock, true);

                    // Save settings to shadow and non-volatile memory
                    await digitalParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

                    //refresh contexts can cause a disconnect on apollo 6.1.2 and before.  so we only send it if we are going to connect back over privacy as in 6.1.3 and beyond this is desired.
                    if (isPiccolo && oldMarketedHearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.Privacy) && fcv > s_23_Yellowstone_MaxFirmwareConfigVersion)
                    {
                        await firmwareControlNew.Piccolo.Services.Programming.Lpi.RefreshContextsV1
                            .RefreshAllContextsAsync()
                            .ConfigureAwait(false);
                    }

                    ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Restoring Mute to original state");

                    var mutedToggleStatusNew = firmwareControlNew?.Piccolo?.VirtualCommands?.Mute
                                               ?? firmwareControlNew?.GetComponent<IMutedStatusToggle>();

                    // Mute is restored only when it was readable at the start of the reset.
                    // Otherwise the aid is left muted as set earlier.
                    if (mutedToggleStatusNew != null && isMutedStatus != null)
                    {
                        await mutedToggleStatusNew.SetMuteStatusAsync((bool)isMutedStatus).ConfigureAwait(false);
                    }

                    // This feature reset should commit the changes to the device overriding other writes originated from the feature initializations
                    if (isCrosTransmitter)
                    {
                        // For CROS transmitters, the ear-to-ear defaults are applied again on the
                        // live aid after all the initialization above.
                        InitializeAdvancedEnvironmentClassification(liveHearingAidController);
                    }

                    var audioInput = liveHearingAidController?.GetComponent<IAudioInputFeature>() as IAudioInputAccess;
                    if (audioInput != null)
                    {
                        // The live features are committed once more only when at least one shaping
                        // vector was captured.
                        if (streamShapingVector != null || micShapingVector != null)
                        {
                            if (streamShapingVector != null)
                            {
                                audioInput.SetStreamShapingVector(streamShapingVector);

                                ExtendCategorizedLogger.Debug(catLogger, $"Shaping vector {string.Join(",", streamShapingVector.Select(v => v.ToString("f3", CultureInfo.InvariantCulture)))}");
                            }

                            if (micShapingVector != null)
                            {
                                audioInput.SetMicShapingVector(micShapingVector);

                                ExtendCategorizedLogger.Debug(catLogger, $"Mic Shaping vector {string.Join(",", micShapingVector.Select(v => v.ToString("f3", CultureInfo.InvariantCulture)))}");
                            }

                            await liveHearingAidController.CommitFeatureChangesAsync(false).ConfigureAwait(false);
                        }
                    }
                    FireProgressChanged(ResetToFactorySettingsProgress.ResetToFactorySettingsComplete, side);
                }


                ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Success");
                ExtendCategorizedLogger.Info(catLogger, "--------------------------------------------------");

                // NOTE: Make sure anything that depends on the EA Model is synchronized in ResetToFactoryUI.LiveHearingAidController_LiveHearingAidControllerChanged().
                return liveHearingAidController;
            }
            catch (Exception ex)
            {
                ExtendCategorizedLogger.Error(catLogger, "Caught an exception while resetting to factory. ", ex);
                ExtendCategorizedLogger.Info(catLogger, "Disposing of objects...");
                // On failure, only the objects created in this method are disposed. The caller's
                // device connection is left open, and the original firmware control has already
                // been disposed once the shipping write finished.
                liveHearingAidController?.Dispose();
                firmwareControlNew?.Dispose();
                protocol?.Dispose();

                ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Failed");
                ExtendCategorizedLogger.Info(catLogger, "--------------------------------------------------");
                // The exception is rethrown unchanged after cleanup. The aid may then still have
                // IsResetSettingsInProgress set.
                throw;
            }
            finally
            {
                // this object is just a holder for the data during reset.  Nobody uses it,
                // so safe to dispose from the library side
                simulatedHearingAidController?.Dispose();
            }
        }

        /// <summary>
        /// On Piccolo aids that expose BleFeatureLeLegacyEnable and have firmware configuration
        /// version 20.1.1.103.0 or later, the shipping value is forced to false. For all other
        /// aids, the dictionary is left unchanged.
        /// </summary>
        private static void LowEnergyPrivacyWorkaround(FirmwareConfigurationVersion firmwareConfigurationVersion,
                                                       bool isPiccolo,
                                                       IDigitalParameterAccess digitalParameterAccess,
                                                       DigitalInstrumentValues digitalInstrumentValues)
        {
            ParameterIdentifier leLegacyEnablePid = new ParameterIdentifier("BleSystem", "BleFeatureLeLegacyEnable");

            // NonSerializableParameterWanted:indirect
            // NonSerializableParameterWanted:peekPoke
            if (isPiccolo && digitalParameterAccess.AvailableSimpleParameterNames.Contains(leLegacyEnablePid))
            {
                if (firmwareConfigurationVersion.CompareTo(FirmwareConfigurationVersion.Parse("20.1.1.103.0")) >= 0)
                {
                    // The indexer adds the entry if the shipping set lacks it and replaces it
                    // otherwise.
                    digitalInstrumentValues[leLegacyEnablePid] = false;
                }
            }
        }

        /// <summary>
        /// This builds a fresh MDA value provider for each simulated aid, with the default and
        /// fully qualified name resolvers.
        /// </summary>
        private static SimulationDefaultMdaValueProvider CreateMdaValueProvider(ICommonDataPath commonDataPath, ICategorizedLogger catLogger)
        {
            MdaBlockProvider mdaBlockProvider = new MdaBlockProvider(commonDataPath, catLogger);

            SimulationMdaVersionProvider simulationMdaVersionProvider =
                new SimulationMdaVersionProvider(mdaBlockProvider, commonDataPath, new DefaultFirmwareMetadataProvider(commonDataPath));

            // Resource keys seems mostly irrelevant for mda values, so just use the defaults.
            CompositeParameterNameResolver parameterNameResolver =
                new CompositeParameterNameResolver(DefaultParameterNameResolver.Common, FullyQualifiedParameterNameResolver.Common);

            // No resource keys are needed since the default functionality just works for this scenario.
            SimulationDefaultMdaValueProvider simulationDefaultMdaValueProvider =
                new SimulationDefaultMdaValueProvider(simulationMdaVersionProvider, mdaBlockProvider, parameterNameResolver);

            return simulationDefaultMdaValueProvider;
        }

        /// <summary>
        /// This produces a log block sorted by parameter name, listing each value on its own line.
        /// </summary>
        private static string ToMdaValues(DigitalInstrumentValues mdaValues)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("----------------------------------------------------");
            builder.AppendLine("                       MDA");
            builder.AppendLine("----------------------------------------------------");

            var values = mdaValues.Select(x => new { Name = x.Key.Name, Value = x.Value }).AsList().OrderBy(x => x.Name).ToList();

            foreach (var value in values)
            {
                builder.AppendLine(ToMdaValueString(value.Name, value.Value));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Byte arrays are logged as their length only. Other non-string enumerables are logged one
        /// indexed element per line, and all other values are formatted invariantly.
        /// </summary>
        private static string ToMdaValueString(string dataName, object dataValue)
        {
            // Special case for ByteArray values so as not to bog down the log.
            if (dataValue is byte[])
            {
                byte[] byteArray = dataValue as byte[];
                return string.Format(CultureInfo.InvariantCulture, "{0}: byte[{1}]", dataName, byteArray.Length);
            }

            // Special case for enumerable values
            if (dataValue is IEnumerable && !(dataValue is string))
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}: ", dataName));

                var index = 0;
                foreach (var value in (dataValue as IEnumerable))
                {
                    builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "\t[{0}]: {1}", index++, value));
                }

                return builder.ToString();
            }

            return string.Format(CultureInfo.InvariantCulture, "{0}: {1}", dataName, dataValue);
        }

        /// <summary>
        /// A null logger is replaced with the common one. Piccolo aids use the command-based path.
        /// Other aids overwrite the bond key and paired-type arrays with 0xFF, and aids without
        /// BLE_NVM_BondKeys are left untouched.
        /// </summary>
        public async Task ClearBleBondKeysAndAccessoryAssociationsAsync(IHearingAidController liveHearingAidController, ICategorizedLogger categorizedLogger)
        {
            if (categorizedLogger == null)
            {
                categorizedLogger = Logger.Common().BindCategory(nameof(ResetToFactorySettingsService));
            }

            if (liveHearingAidController.FirmwareControl.GetComponent<FirmwareControlCreationData>().IsPiccolo)
            {
                ExtendCategorizedLogger.Info(
                    categorizedLogger, "Using Piccolo method to clear bond keys and accessories...");
                await ClearBleBondKeysAndAccessoryAssociationsForAPiccoloDeviceAsync(liveHearingAidController.FirmwareControl, categorizedLogger).ConfigureAwait(false);
            }
            else
            {
                ExtendCategorizedLogger.Info(categorizedLogger, "Gathering parameter info...");
                IDigitalParameterAccess digitalParameterAccess = liveHearingAidController.GetComponent<IDigitalParameterAccess>();
                ParameterIdentifier pairedDeviceTypeParameterIdentifier = new ParameterIdentifier("PairedDeviceType");
                ParameterIdentifier bondKeysParam = new ParameterIdentifier("BLE_NVM_BondKeys");

                if (!digitalParameterAccess.Contains(bondKeysParam))
                {
                    return;
                }

                ExtendCategorizedLogger.Info(categorizedLogger, "Reading bond key info from device...");

                InstrumentValues values = (InstrumentValues)await digitalParameterAccess.ReadValuesAsync(
                    new[] { bondKeysParam, pairedDeviceTypeParameterIdentifier },
                    true,
                    true
                ).ConfigureAwait(false);

                EndiannessAwareByteArray bondKeys = (EndiannessAwareByteArray)values[bondKeysParam];
                List<byte> pairedDeviceTypes = (List<byte>)values[pairedDeviceTypeParameterIdentifier];

                // Clear bond keys
                byte[] bondKeyData = Enumerable.Repeat(byte.MaxValue, bondKeys.Count).ToArray();

                // Clear paired device types
                List<byte> clearedPairedDeviceTypes = Enumerable.Repeat(byte.MaxValue, pairedDeviceTypes.Count).ToList();

                // Write these two at the same time because they are stored in the same NVM sector. Clearing bond keys only means nothing!
                DigitalInstrumentValues allDigitalValues = new DigitalInstrumentValues
                {
                    {bondKeysParam, new EndiannessAwareByteArray(bondKeyData, bondKeys.WordSize, bondKeys.ArrayEndianness)},
                    {pairedDeviceTypeParameterIdentifier, clearedPairedDeviceTypes}
                };

                DigitalInstrumentValues ramValues = new DigitalInstrumentValues
                {
                    {pairedDeviceTypeParameterIdentifier, clearedPairedDeviceTypes}
                };

                // Both arrays go in one write and one commit because they share an NVM sector.
                digitalParameterAccess.WriteValues(allDigitalValues, MirroredParameterOption.MirrorAndLock, true);
                await digitalParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

                // Only the paired device types are loaded into the virtual aid, so its state
                // matches the device.
                ModeledInstrumentValues modeledValues = ramValues.ToModeledValues(liveHearingAidController.VirtualHearingAid.ElectroAcousticModel);
                liveHearingAidController.VirtualHearingAid.SerializationOrchestrator.Deserialize(modeledValues);
                ExtendCategorizedLogger.Info(categorizedLogger, "Bond key de-serialization complete.");
            }
        }

        /// <summary>
        /// This path accepts Piccolo aids only and throws for others. It deletes broadcast
        /// accessories, queues accessory deletions per group and the clear-bond-keys command, and
        /// may mark the programmer bond for deletion.
        /// </summary>
        public async Task ClearBleBondKeysAndAccessoryAssociationsForAPiccoloDeviceAsync(IFirmwareControl firmwareControl, ICategorizedLogger categorizedLogger)
        {
            if (categorizedLogger == null)
            {
                categorizedLogger = Logger.Common().BindCategory(nameof(ResetToFactorySettingsService));
            }

            var firmwareControlCreationData = firmwareControl.GetComponent<FirmwareControlCreationData>();

            if (!firmwareControlCreationData.IsPiccolo)
            {
                throw new InvalidOperationException("You cannot call this overload of ClearBleBondKeysAndAccessoryAssociationsAsync for SSI aids.  You must use the overload which takes an IHearingAidController argument.");
            }

            IPiccoloProtocol piccoloProtocol = firmwareControl.Piccolo;
            FirmwareVersion firmwareVersion = await piccoloProtocol.Services.Programming.Device.GetFirmwareVersionV1.GetFirmwareVersionAsync().ConfigureAwait(false);
            ILpiGetVersionV1Response lpiGetVersionV1Response = await piccoloProtocol.Services.Programming.Lpi.GetVersionV1.GetVersionAsync().ConfigureAwait(false);
            ILogicalParameterInterfaceVersion lpiVersion = lpiGetVersionV1Response.ToLpiVersion();

            ExtendCategorizedLogger.Info(categorizedLogger, $"LPI version read during reset to factory is {lpiVersion}");

            bool applyAftonBondKeyClearCommandWorkaround = false;

            if (firmwareVersion.FirmwarePlatform == FirmwarePlatform.Mozart)
            {
                // Firmware Configuration Version <= 20.1.0.13 in joliet requires a hand crafted clear bond keys command instead of using the provided command.
                // We need to clear out bond keys themselves as well as delete certain data from afs and also deleting the programmer bond at the end...
                // The FCV is the last part of the firmware version (1.2.3.4.xxxx where xxxx is fcv).

                // For the sake of readability and maintainabliity, let's hard-code it.
                if (firmwareVersion.CompareTo(FirmwareVersion.Parse("10.0.0.13.65535")) <= 0)
                {
                    applyAftonBondKeyClearCommandWorkaround = true;
                }
            }

            IRfClearBondKeysV1Command clearBondKeysCommandFactory = piccoloProtocol.Services.Programming.Device.RF.ClearBondKeysV1;

            // The clear command must be supported even when the workaround path will not send it.
            // Otherwise the method throws before anything is deleted.
            if (!clearBondKeysCommandFactory.IsSupported)
            {
                throw new InvalidOperationException($"The clear bond keys command is not supported on firmware version {firmwareVersion}; it should be.");
            }

            var deleteBroadcastAccessories = firmwareControl.GetComponent<IDeleteBroadcastAccessories>();
            if (deleteBroadcastAccessories != null)
            {
                await deleteBroadcastAccessories.DeleteBroadcastAccessoriesAsync().ConfigureAwait(false);
            }

            ILogicalFirmwareMetadata firmwareMetadata = firmwareControlCreationData.PiccoloMetadataProvider.GetFirmwareMetadata(lpiVersion);

            // Clear Accessories
            IRfDeleteAccessoryV1Command deleteAccessoryCommandFactory = piccoloProtocol.Services.Programming.Device.RF.DeleteAccessoryV1;

            // One delete command is queued for each metadata context that contains the accessory
            // association group. The loop below uses group IDs 0 to count-1. When deletion is
            // unsupported, the count is 0 and nothing is queued.
            int accessoryAssociationGroups = deleteAccessoryCommandFactory.IsSupported ? firmwareMetadata.Contexts.Count(context => context.Groups.ContainsKey(BleAccessoryAssociationGroupId)) : 0;
            // The list has room for the per-group deletes plus the delete-all and clear-bond-keys
            // commands.
            var commands = new List<IPiccoloCommand<INullResponse>>(accessoryAssociationGroups + 2);

            var piccoloCommandProcessor = firmwareControl.GetComponent<IPiccoloCommandProcessor>();

            if (deleteAccessoryCommandFactory.IsSupported)
            {
                for (byte groupId = 0; groupId < accessoryAssociationGroups; ++groupId)
                {
                    commands.Add(deleteAccessoryCommandFactory.CreateCommand(groupId));
                }

                // v0.3.1.6 and up on 20.1.3 silk onward added a way to delete all accessories in one command instead of having to pass the group id.  also needed for LE privacy and also for not crashing with repeated group id used.
                if (piccoloProtocol.Services.ProtocolVersion >= Version.Parse("0.3.1.6"))
                {
                    commands.Add(deleteAccessoryCommandFactory.CreateCommand(byte.MaxValue));
                }
            }

            if (!applyAftonBondKeyClearCommandWorkaround)
            {
                commands.Add(clearBondKeysCommandFactory.CreateCommand());
            }

            IDeviceConnection deviceConnection = firmwareControl.GetComponent<IDeviceConnection>();

            // The connection is checked before any command runs, because the programmer bond
            // deletion in finally needs it.
            if (deviceConnection == null)
            {
                ExtendCategorizedLogger.Error(categorizedLogger, "The firmware control returned a null value from GetComponent<IDeviceConnection>()");
                throw new InvalidOperationException("The firmware control returned a null value from GetComponent<IDeviceConnection>()");
            }

            bool clearAccessoriesAndBondKeysCommandCollectionCompleted = false;
            bool deleteProgrammerBondIfRequired = false;

            try
            {
                try
                {
                    if (commands.Count > 0)
                    {
                        ExtendCategorizedLogger.Info(categorizedLogger, "Clearing bond and accessory keys...");
                        await piccoloCommandProcessor.ExecuteCommandsAsync(commands).ConfigureAwait(false);
                        clearAccessoriesAndBondKeysCommandCollectionCompleted = true;

                        if (!applyAftonBondKeyClearCommandWorkaround)
                        {
                            deleteProgrammerBondIfRequired = true;
                        }
                    }

                    if (applyAftonBondKeyClearCommandWorkaround)
                    {
                        ExtendCategorizedLogger.Debug(categorizedLogger, "Aid is in FW version range impacted by a bond key bug. Falling into patch.");

                        // Since we have  no command to clear bond info...
                        // clear afs file and destroy all the programmers' bonds to clear bond keys.
                        // We go over BLE, so align this function to PiccoloProtocol.WriteBluetoothPairedKeyData.

                        // We need to trigger LINK_LOSS_TIMEOUT event before writing to afs for this to be effective, so writing to afs should be done with and only with the overload that tells the firmware to trigger LINK_LOSS_TIMEOUT event.

                        var maskQuery = await piccoloProtocol.Services.Programming.Afs.GetAttributesV1.GetAttributesAsync(0, FileTypeIds.NvmBluetoothPairKey, true)
                                                             .ConfigureAwait(false);

                        // write 0xFF to file that satisfy the size while triggering LINK_LOSS_TIMEOUT event to remove pairing.
                        await piccoloProtocol.Services.Programming.Afs.WriteV1.WriteAsync(
                            0,
                            FileTypeIds.NvmBluetoothPairKey,
                            true,
                            0,
                            Enumerable.Repeat(byte.MaxValue, (int)maskQuery.FileLength).ToArray()).ConfigureAwait(false);

                        deleteProgrammerBondIfRequired = true;
                    }
                }
                catch (PiccoloClientDisconnectedException)
                {
                    // A disconnect still marks the programmer bond for deletion when the command
                    // batch had completed or the workaround was not in use. The exception is then
                    // rethrown.
                    if (clearAccessoriesAndBondKeysCommandCollectionCompleted || !applyAftonBondKeyClearCommandWorkaround)
                    {
                        deleteProgrammerBondIfRequired = true;
                    }

                    throw;
                }
            }
            finally
            {
                // For Joliet and earlier, if we clear the bond keys from the aid, are in the FCV range that was impacted by the bug where we have no command to clear bond keys from
                // and the hand coded afs bond path is followed and the Afs write goes through and did not result in an exception (device disconnect) then we know explicitly we must
                // destroy the current programmer bond right away, so do it, if possible (ble required to execute).  For other aids that are legit, this issue is not an issue.
                if (deleteProgrammerBondIfRequired)
                {
                    var securityManager = deviceConnection as IBleSecurityManagerDeviceConnection;
                    if (securityManager != null)
                    {
                        await securityManager.DeleteBondOnDisconnectAsync().ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Aids without a self-check service are left unchanged.
        /// </summary>
        private static async Task ClearSelfCheckDataAsync(IHearingAidController liveHearingAidController)
        {
            ISelfCheckService selfCheckService = liveHearingAidController.GetComponent<ISelfCheckService>();

            if (selfCheckService != null)
            {
                await selfCheckService.ClearTestDataAsync().ConfigureAwait(false);
            }
        }

        /// <param name="repositoryContainer"></param>
        /// <param name="oldMarketedHearingAidConfiguration"></param>
        /// <param name="hearingAidConfigurationId">aid config ID/environment ID</param>
        /// <param name="hearingAidConfigurationFactoryOverride"></param>
        private static IHearingAidConfiguration CreateHearingAidConfiguration(
            RepositoryContainer repositoryContainer,
            IMarketedHearingAidConfiguration oldMarketedHearingAidConfiguration,
            int hearingAidConfigurationId,
            IHearingAidConfigurationFactory? hearingAidConfigurationFactoryOverride)
        {
            // Any CROS type other than Transmitter becomes None in the key.
            bool isCrosTransmitter = oldMarketedHearingAidConfiguration.CrosDeviceType == CrosDeviceType.Transmitter;

            IHearingAidConfigurationKey hearingAidConfigurationKey =
                new HearingAidConfigurationKey(
                    hearingAidConfigurationId,
                    isCrosTransmitter ?
                        CrosDeviceType.Transmitter :
                        CrosDeviceType.None,
                    oldMarketedHearingAidConfiguration.Side,
                    oldMarketedHearingAidConfiguration.HardwareParameterSetStyle);

            var config = repositoryContainer.GetRepository<IInstrumentConfigurationProvider>();

            // Reset to Factory Settings should get the configuration w/ theoretical clean configuration
            // Updating CrossDevice according to instrument configuration table.
            if (hearingAidConfigurationFactoryOverride == null)
            {
                hearingAidConfigurationFactoryOverride = HearingAidConfigurationFactory.Common;
            }

            IHearingAidConfiguration hearingAidConfiguration =
                hearingAidConfigurationFactoryOverride.CreateHearingAidConfiguration(
                    hearingAidConfigurationKey, config);

            return hearingAidConfiguration;
        }

        private static IMarketedHearingAidConfiguration GetMarketedHearingAidConfiguration(
            IFirmwareControl firmwareControl,
            RepositoryContainer repositoryContainer,
            IApplicationCache applicationCache)
        {
            IHearingAidConfigurationAccess hearingAidConfigurationAccess =
                firmwareControl.GetComponent<IHearingAidConfigurationAccess>();

            // The configuration key can only be read through this component, so the reset cannot
            // proceed without it.
            if (hearingAidConfigurationAccess == null)
            {
                throw new InvalidOperationException(
                    "Cannot find a component that implements IHearingAidConfigurationAccess. You are probably missing the Factory that creates " +
                    "this.");
            }

            IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey =
                hearingAidConfigurationAccess.ReadHearingAidConfigurationKey();

            return MarketedHearingAidConfigurationFactory.Common.CreateMarketedHearingAidConfiguration(
                marketedHearingAidConfigurationKey, repositoryContainer, applicationCache);
        }

        /// <summary>
        /// Only StandardProduct shell codes are reset to the manufacturing default matrix. The
        /// method returns the configuration ID to use afterwards, which is the new one only when
        /// the matrix changed.
        /// </summary>
        private static async Task<int> UpdateMatrixAsync(
            IMarketedHearingAidConfiguration oldMarketedHearingAidConfiguration,
            IDigitalParameterAccess digitalParameterAccess,
            RepositoryContainer repositoryContainer,
            ICategorizedLogger catLogger,
            bool isPiccolo)
        {
            if (oldMarketedHearingAidConfiguration.ShellCode == ShellCode.StandardProduct)
            {
                IAcousticOptionsSelectionDataProvider provider = repositoryContainer.GetRepository<IAcousticOptionsSelectionDataProvider>();

                MatrixWithReceiverTypeList targetMatrixInfo = isPiccolo
                    ? provider.GetManufacturingDefaultMatrixPiccolo(oldMarketedHearingAidConfiguration.HearingAidConfigurationId)
                    : provider.GetManufacturingDefaultMatrixSSI(oldMarketedHearingAidConfiguration.HearingAidConfigurationId);

                // A StandardProduct with no default matrix stops the reset before any matrix
                // write.
                if (targetMatrixInfo == null)
                {
                    throw new InvalidOperationException(
                        $"Cannot find default matrix for hearing aid configuration: {oldMarketedHearingAidConfiguration.HearingAidConfigurationId}");
                }

                Matrix targetMatrix = targetMatrixInfo.Matrix;

                if (targetMatrix.Equals(oldMarketedHearingAidConfiguration.Matrix))
                {
                    ExtendCategorizedLogger.Info(catLogger, $"Reset Progress:  Matrix is already set to the default matrix: {targetMatrix}");
                    return oldMarketedHearingAidConfiguration.HearingAidConfigurationId;
                }

                ExtendCategorizedLogger
                    .Info(
                        catLogger,
                        $"Reset Progress:  Resetting matrix to: {targetMatrix} with hearing aid configuration id: {targetMatrixInfo.HearingAidConfigurationId}");

                DigitalInstrumentValues generatedMdaParameters = new DigitalInstrumentValues();

                // Piccolo aids switch the matrix by configuration ID. Other aids get the matrix
                // output and gain written directly.
                if (isPiccolo)
                {
                    generatedMdaParameters.Add(Mda.HearingAidConfigurationId, targetMatrixInfo.HearingAidConfigurationId);
                }
                else
                {
                    generatedMdaParameters.Add(new ParameterIdentifier("MDA_MatrixPeakOutput"), targetMatrix.Output);
                    generatedMdaParameters.Add(new ParameterIdentifier("MDA_MatrixGain"), targetMatrix.Gain);
                }

                digitalParameterAccess.WriteValues(generatedMdaParameters, MirroredParameterOption.MirrorAndLock, true);
                await digitalParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

                return targetMatrixInfo.HearingAidConfigurationId;
            }

            return oldMarketedHearingAidConfiguration.HearingAidConfigurationId;
        }

        /// <summary>
        ///     This method sets features back to defaults but maintains user settings where appropriate
        ///     (i.e. if patient was in a rehab environment, we do not transition to a start-up environment).
        /// </summary>
        /// <param name="hearingAidController">the controller from which to read the shipping parameters</param>
        /// <param name="isStandardProduct"></param>
        /// <param name="side"></param>
        private static void InitializeSimulatedHearingAid(IHearingAidController hearingAidController,
                                                          bool isStandardProduct,
                                                          Side side,
                                                          ICategorizedLogger catLogger,
                                                          bool isPiccolo,
                                                          IThresholdKneepointParameterNameProvider thresholdKneepointParameterNameProviderOverride,
                                                          IInitialParameterValueProvider thresholdParameterValueProviderOverride)
        {
            // Order here is important because MECO is used to estimate best fit and services that come afterwards
            // have algorithms that use MECO as an input value
            ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Feature:  Meco");
            // Both branches set the formula, audiogram and target before Best Fit, because each
            // later step reads the results of the earlier ones.
            if (isStandardProduct)
            {
                // We will set the Fitting Formula on simulation because that is the only way to get the call to fitting formula changed event to fire on the live aid. Eventually we should make it fire another way so that can change.
                FittingFormulaName defaultFittingFormula = GetDefaultFittingFormulaForFactoryReset(hearingAidController.VirtualHearingAid.HearingAidConfiguration, isPiccolo);
                hearingAidController.GetComponent<IFittingConfigurationFeature>().FittingFormula.Position = defaultFittingFormula;

                // 1) If the aid is being set to the factory defaults, the Fitting Formula should be set to whatever the factory default formula predominantly used is and must be paired with the audiogram for the given fitting formula. It should no longer be a Flat50 audiogram when going to factory defaults.
                // *NOTE for Standard product, the best we can do is pair it with NALR, as our impedence values will not reflect our flat 50 audiogram if we pair it with Flat50, which is the "default manufacturing programming" on a standard product.
                InitializeAudiogramForBestFit(hearingAidController, side, defaultFittingFormula, catLogger);

                // DO NOT MOVE the following step--it cannot be done this early for standard product resets (unlike SSI) because of the FittingFormulaNALR dependancy on BestFit, which on the simulated aid version of this causes the MECO to be set to 10dB.  So we need to wait for it to finish before setting the MECO values.
                hearingAidController.GetComponent<IAcousticOptionRecommendationService>()?.SetAcousticOptionsToRecommendations();

                // 2) In order to make sure that that the preset environment target gain of 6dB HL change is not carried over to the live aid. This step should be done on the simulated fitting just before best fit and the new mod target levels should be used INSTEAD of regenerating the target. This is what manual fitting does and is the safest approach.
                int starNormalId = hearingAidController.GetComponent<IEnvironmentsFeature>().GetStarNormalPresetIndex();
                // Levels 50, 65, 80 and 200 are passed with a vented coupler in dB HL, using the
                // star-normal preset index.
                ITarget target = hearingAidController.GetComponent<ITargetGenerationService>().GenerateTarget(starNormalId, new[] { 50, 65, 80, 200 }, CouplerMode.Vented, LevelUnit.DbHl, InputStimulusType.On, 3);

                // 3) Apply the Best Fit algorithm on the new factory programmed mod targets, to adjust for lower gains and make it a bit softer.
                hearingAidController.GetComponent<IBestFitService>().ApplyBestFitAndInitializeEnvironmentsToDefaults(target, TargetMatchContext.Monaural);

                // First, iterate through preset 1(Index 0) - 3(Index 2) that are enabled through InitializeFeatures and initialize those presets
                hearingAidController.GetComponent<IBestFitService>().ApplyBestFitAndEnvironmentsAll(target, TargetMatchContext.Monaural);

                InitializeThresholdsForDisabledEnvironments(
                    hearingAidController,
                    thresholdKneepointParameterNameProviderOverride,
                    thresholdParameterValueProviderOverride);

                // Forcing MECO to full-on gain is optional. It runs only when the service data
                // holds ResetStandardProductGainToFOG set to a parseable true.
                ServiceData resetToFactoryServiceData = hearingAidController?.VirtualHearingAid?.VirtualHearingAidCreationData?.ServiceDataDictionary?["ResetToFactoryService"];
                if (resetToFactoryServiceData != null && resetToFactoryServiceData.AdditionalData?.ContainsKey("ResetStandardProductGainToFOG") is true)
                {
                    if (bool.TryParse(resetToFactoryServiceData.AdditionalData["ResetStandardProductGainToFOG"], out bool resetStandardProductGainToFOG))
                    {
                        if (resetStandardProductGainToFOG)
                        {
                            // Should be invoked after Best Fit for factory reset because factory reset allows gains set by Best Fit to be high sometimes (ex. Preset 2, Mod01 in DELTAHP).
                            InitializeMecoGainsToStandardDefault(hearingAidController, true);
                        }
                    }
                }
            }
            else
            {
                // We will set the Fitting Formula on simulation because that is the only way to get the call to fitting formula changed event to fire on the live aid. Eventually we should make it fire another way so that can change.
                FittingFormulaName defaultFittingFormula = GetDefaultFittingFormulaForFactoryReset(hearingAidController.VirtualHearingAid.HearingAidConfiguration, isPiccolo);
                hearingAidController.GetComponent<IFittingConfigurationFeature>().FittingFormula.Position = defaultFittingFormula;

                // 1) If the aid is being set to the factory defaults, the Fitting Formula should be set to whatever the factory default formula predominantly used is and must be paired with the audiogram for the given fitting formula. It should no longer be a Flat50 audiogram when going to factory defaults.
                InitializeAudiogramForBestFit(hearingAidController, side, defaultFittingFormula, catLogger);

                // 2) In order to make sure that that the preset environment target gain of 6dB HL change is not carried over to the live aid. This step should be done on the simulated fitting just before best fit and the new mod target levels should be used INSTEAD of regenerating the target. This is what manual fitting does and is the safest approach.
                int starNormalId = hearingAidController.GetComponent<IEnvironmentsFeature>().GetStarNormalPresetIndex();
                ITarget target2 = hearingAidController.GetComponent<ITargetGenerationService>()
                                                      .GenerateTargetForFittingFormula(
                                                          defaultFittingFormula,
                                                          starNormalId,
                                                          new[] { 50, 65, 80, 200 },
                                                          CouplerMode.Vented,
                                                          LevelUnit.DbHl,
                                                          InputStimulusType.On,
                                                          null,
                                                          null);

                // 3) Apply the Best Fit algorithm on the new factory programmed mod targets, to adjust for lower gains and make it a bit softer.
                IBestFitService bestFitService = hearingAidController.GetComponent<IBestFitService>();
                // The environments are first initialized to defaults together with Best Fit, and
                // then Best Fit is applied to all presets.
                bestFitService.ApplyBestFitAndInitializeEnvironmentsToDefaults(target2, TargetMatchContext.Monaural, preferences: BestFitPreferences.Default);

                // Second, iterate through preset 1(Index 0) - 8(Index 7)
                bestFitService.ApplyBestFitAndEnvironmentsAll(target2, TargetMatchContext.Monaural, preferences: BestFitPreferences.Default);
            }

            // Order is no longer important for these because all these features are less dependant on the result of 2-Best Fit result.
            ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Feature:  Various");
            InitializeGainAcclimatization(hearingAidController);

            // NOTE: Device specific setting should be applied to Anchored Advanced parameters
            // If it is applied to Advanced parameters, resulting values are overwritten by Anchored default values.
            InitializeAccessories(hearingAidController);
            InitializeAdvancedEnvironmentClassification(hearingAidController);
            InitializeUserControl(hearingAidController);
            InitializeFallDetection(hearingAidController);
            InitializeHearingAidSide(hearingAidController);
            InitializeAudioInputFeature(hearingAidController);
        }

        /// <summary>
        /// Position is set even when the adjustment is disabled, so the initial value reaches
        /// hardware.
        /// </summary>
        private static void InitializeIsPatientBleBlocked(IHearingAidController liveAid)
        {
            IAdjustment<bool>? isPatientBleBlockedFeature = liveAid.GetComponent<IFittingConfigurationFeature>()?.IsPatientBleBlocked;

            if (isPatientBleBlockedFeature is null) { return; }

            // intentionally ignoring the `IsEnabled` property, because we want to be able to set initial position on real hardware
            isPatientBleBlockedFeature.SetPositionEvenIfDisabled(false);
        }

        private static async Task InitializeLiveHearingAidAsync(
            IHearingAidController liveAid,
            bool isStandardProduct,
            IResetToFactoryMdaParameterProvider resetToFactoryMdaParameterProvider,
            ICategorizedLogger catLogger,
            bool isPiccolo)
        {
            ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Feature:  FBC");
            IDigitalParameterAccess digitalParameterAccess = liveAid.GetComponent<IDigitalParameterAccess>();

            // This must precede pairing and bond-key clearing, because the non-standard path
            // rewrites bond keys.
            await ResetFBCFilters(liveAid, isStandardProduct, isPiccolo).ConfigureAwait(false);

            InitializeIsScifEnabled(liveAid, isPiccolo, resetToFactoryMdaParameterProvider, digitalParameterAccess);

            InitializeIsPatientBleBlocked(liveAid);

            ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Feature:  Aid Pairing");
            await liveAid.GetComponent<PRINOZO.Fitting.Services.OppositeSidePairing.IOppositeSidePairingService>().RemoveAidPairingAsync().ConfigureAwait(false);

            ExtendCategorizedLogger.Info(catLogger, "Reset Progress:  Feature:  Device Name");
            var gitemDevelopmentDeviceNameParamIdentifier = new ParameterIdentifier("FittingConfiguration", "DeviceName");
            if (digitalParameterAccess.AvailableSimpleParameterNames.Contains(gitemDevelopmentDeviceNameParamIdentifier))
            {
                // Both the development name parameter and the Piccolo BleSystem name are given the
                // same fixed name. Non-Piccolo aids get the parameter's default value.
                digitalParameterAccess.WriteValues(new DigitalInstrumentValues { { gitemDevelopmentDeviceNameParamIdentifier, "Zenrovio_HA" } }, MirroredParameterOption.MirrorAndLock, true);
            }
            else
            {
                var nameParamId = isPiccolo ? new ParameterIdentifier("BleSystem", "DeviceName") : new ParameterIdentifier("Device_Name");

                // this should only be an old api aid.  get the default value, even if it's blank.
                if (digitalParameterAccess.AvailableSimpleParameterNames.Contains(nameParamId))
                {
                    var value = isPiccolo ? new DigitalInstrumentValues { { nameParamId, "Zenrovio_HA" } } : digitalParameterAccess.GetDefaultValuesFor(new[] { nameParamId });
                    digitalParameterAccess.WriteValues(value, MirroredParameterOption.MirrorAndLock, true);
                }
            }

            string autoTurnOffTimerParameterName = "AutoOff_Timer";
            if (digitalParameterAccess.AvailableSimpleParameterNames.Contains(autoTurnOffTimerParameterName))
            {
                digitalParameterAccess.WriteValues(new DigitalInstrumentValues { { autoTurnOffTimerParameterName, 0 } }, MirroredParameterOption.MirrorAndLock, true);
            }
        }

        private static void InitializeIsScifEnabled(
            IHearingAidController liveAid,
            bool isPiccolo,
            IResetToFactoryMdaParameterProvider resetToFactoryMdaParameterProvider,
            IDigitalParameterAccess digitalParameterAccess)
        {
            IFittingConfigurationFeature fittingConfigurationFeature = liveAid.GetComponent<IFittingConfigurationFeature>();

            // Nothing is set on non-Piccolo aids, or when the feature or the adjustment is
            // missing.
            if (fittingConfigurationFeature?.IsScifEnabled is null || !isPiccolo) { return; }

            switch (fittingConfigurationFeature.ScifCompatibility)
            {
                // Let's do the SCIF editability to ScifCompatibility binding magic here.
                case ScifCompatibility.Optional:

                    fittingConfigurationFeature.IsScifEnabled.SetPositionEvenIfDisabled(
                        resetToFactoryMdaParameterProvider.GetIsScifAllowedValue(digitalParameterAccess));

                    break;

                case ScifCompatibility.None:
                // Any unrecognized compatibility is treated like None, which disables SCIF.
                default:

                    fittingConfigurationFeature.IsScifEnabled.SetPositionEvenIfDisabled(false);
                    break;
            }
        }

        /// <summary>
        /// Standard Piccolo products reset only the static filters. Non-standard products clear the
        /// feedback cancellation settings and disable the bulk delay. Standard non-Piccolo products
        /// are left unchanged.
        /// </summary>
        private static async Task ResetFBCFilters(IHearingAidController liveAid, bool isStandardProduct, bool isPiccolo)
        {
            if (isStandardProduct)
            {
                if (isPiccolo)
                {
                    IFeedbackCanceller fbc = liveAid.GetComponent<IFeedbackCanceller>();
                    if (fbc != null)
                    {
                        await fbc.ResetStaticFiltersAsync(false).ConfigureAwait(false);
                    }
                }
            }
            else
            {
                var fbcInitializationService = liveAid.GetComponent<PRINOZO.Fitting.Services.FeedbackCancellation.IFeedbackCancellationInitializationService>();
                if (fbcInitializationService != null)
                {
                    await fbcInitializationService.ClearFeedbackCancellationSettingsAsync().ConfigureAwait(false);
                    await fbcInitializationService.DisableFBCBulkDelayParameterAsync().ConfigureAwait(false);
                }
            }
        }

        private static void InitializeAudioInputFeature(IHearingAidController liveAid)
        {
            var audioInput = liveAid.GetComponent<IAudioInputFeature>() as IAudioInputAccess;
            if (audioInput != null)
            {
                audioInput.UpdateAutomaticTelephoneResponseEventState();
            }

            return;
        }

        /// <summary>
        /// The problem: Each preset has three thresholds and two kneepoints. When the Environments are disabled, MDA(user programmable) and EE(not user programmable) keep the same parameter ID while changing the environment, unlike enabled environments in which MDA/EE appends a unique environment tag when preset clones are made. The CMF file writes parameters using environment tag such as Threshold_Kneepoint_S1, Threshold_Kneepoint_M1, ... If all disabled environments retain different values written in the CMF file, changing the environment will override the threshold and kneepoint of the previous enabled environment hence sound dynamic changes while changing presets in spite of both MDA and EE having different values.
        /// This hard coded work around alleviates the problem by writing a uniform simple value.
        /// Further levels of investigation might result in determining which environments have thresholds and kneepoints differences unlike others while both enabled and disabled, or simply manually program each disabled environments - P17196 59.2
        /// This problem originates from LP16026, LP13714, LP13311, (P15386), LP13345, LP13979, LP15440, LP16026, LP02683, LP13836, P2019, and LP06694
        /// </summary>
        public static void InitializeThresholdsForDisabledEnvironments(
            IHearingAidController liveAid,
            IThresholdKneepointParameterNameProvider? thresholdKneepointParameterNameProviderOverride = null,
            IInitialParameterValueProvider? thresholdParameterValueProviderOverride = null,
            int manufacturingVariationPackageId = 0)
        {
            IThresholdKneepointParameterNameProvider thresholdKneepointParameterNameProvider = thresholdKneepointParameterNameProviderOverride ??
                new ThresholdKneepointParameterNameProvider(liveAid.VirtualHearingAid.FirmwareConfigurationVersion);

            IEnvironmentsFeature environmentsFeature = liveAid.GetComponent<IEnvironmentsFeature>();

            List<ParameterIdentifier> eeAndMdaParameterIds = new List<ParameterIdentifier>();

            bool isPiccolo = liveAid.VirtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();

            // Only presets whose environment is disabled get uniform thresholds. Enabled
            // environments keep their own tagged values.
            foreach (var disabledEnvPreset in environmentsFeature.FeaturePresets.Where(efp => efp.Environment.Position.IsDisabledEnvironment))
            {
                int presetIndex = disabledEnvPreset.PresetIndex;

                if (isPiccolo)
                {
                    // Generate something like Memory1, Memory2...
                    var memoryPrefix = "Memory" + (presetIndex + 1).ToString();

                    eeAndMdaParameterIds.Add(new ParameterIdentifier(memoryPrefix, thresholdKneepointParameterNameProvider.ThresholdKneepoint1ParameterName));
                    eeAndMdaParameterIds.Add(new ParameterIdentifier(memoryPrefix, thresholdKneepointParameterNameProvider.ThresholdKneepoint2ParameterName));
                    eeAndMdaParameterIds.Add(new ParameterIdentifier(memoryPrefix, thresholdKneepointParameterNameProvider.ThresholdKneepoint3ParameterName));
                }
                else
                {
                    eeAndMdaParameterIds.Add(new ParameterIdentifier(thresholdKneepointParameterNameProvider.ThresholdKneepoint1ParameterName, presetIndex));
                    eeAndMdaParameterIds.Add(new ParameterIdentifier(thresholdKneepointParameterNameProvider.ThresholdKneepoint2ParameterName, presetIndex));
                    eeAndMdaParameterIds.Add(new ParameterIdentifier(thresholdKneepointParameterNameProvider.ThresholdKneepoint3ParameterName, presetIndex));
                }
            }

            // If needed, we can make the property settable from a service that calls ResetToFactorySettings
            IInitialParameterValueProvider thresholdParameterValueProvider = thresholdParameterValueProviderOverride
                                                                             ?? new ThresholdKneepointSimulatingInitialParameterValueProvider(ThresholdKneepointGenerator.Common);

            IDigitalParameterAccess digitalParameterAccess = liveAid.GetComponent<IDigitalParameterAccess>();

            ModeledInstrumentValues thresholdParameterValues = thresholdParameterValueProvider.GetInitialModeledInstrumentValues(liveAid.VirtualHearingAid, eeAndMdaParameterIds, digitalParameterAccess);

            // The values go into the virtual aid only. Serialization later carries them to the
            // device.
            liveAid.VirtualHearingAid.SerializationOrchestrator.Deserialize(thresholdParameterValues);
        }

        public static void InitializeMaximumAppliedVolume(IHearingAidController liveAid)
        {
            // Ideally I'd like this to be driven by some kind of FCPContainer message for when FCP changes
            if (liveAid.GetComponent<IVolumeControlFeature>() is PRINOZO.VirtualFitting.Features.VolumeControl.IAppliedMaximumLevelFeatureAccess max)
            {
                max.ForceRefresh();
            }
        }

        private static void InitializeRemoteProgramming(IDigitalParameterAccess digitalParameterAccess, bool isPiccolo)
        {
            ParameterIdentifier paramId = isPiccolo
                ? new ParameterIdentifier("DataLogGlobal", "DtmfRemoteProgrammingSessionCount")
                : new ParameterIdentifier("DataLogDTMFRemProgSessionCount");

            if (digitalParameterAccess.AvailableSimpleParameterNames.Contains(paramId))
            {
                digitalParameterAccess.WriteValues(
                    new DigitalInstrumentValues
                    {
                        { paramId, 0 },
                    },
                    MirroredParameterOption.MirrorAndLock,
                    true);
            }
        }

        private static void InitializeHearingAidSide(IHearingAidController liveAid)
        {
            if (liveAid.VirtualHearingAid.HearingAidConfiguration.ProductType == ProductType.SoundTip)
            {
                liveAid.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>().Side.Position =
                    VirtualFitting.ComponentFramework.Data.HearingAidSide.Left;
            }
        }

        public static void InitializeMecoGainsToStandardDefault(IHearingAidController liveAid, bool forceToFullOnGain = false)
        {
            var serialControl = liveAid.VirtualHearingAid.SerializationOrchestrator;
            var modelResponseService = liveAid.GetComponent<IModelingResponseService>();

            using (serialControl.BeginSerializationTransaction())
            using (modelResponseService.ModelChangedEventSuppressor.BeginTransaction())
            {
                var mecoFeature = liveAid
                    .GetComponent<IMecoFeature>();

                foreach (var feature in mecoFeature.FeaturePresets)
                {
                    // Gains are indexed in parallel, so AllGains, UnconstrainedGainLoud and
                    // MaxOutput must have matching counts.
                    for (int i = 0; i < feature.AllGains.Count; i++)
                    {
                        var allGain = feature.AllGains[i];
                        var ucl = feature.UnconstrainedGainLoud[i];
                        var maxOutput = feature.MaxOutput[i];

                        // Make full on gain when writing to the device because GenerateAudiologyAwareTarget2() applies gain based on
                        // position set by SetOSPL() not gain from CalculateGain2().

                        var maxGain = allGain.PositionMap.FindMaxEnabledPosition();

                        allGain.Position = maxGain;
                        ucl.Position = maxGain;

                        var maxFreq = maxOutput.PositionMap.FindMaxEnabledPosition();
                        maxOutput.Position = maxFreq;
                    }
                }

                // With forceToFullOnGain set, presets stay at maximum gain. Otherwise every
                // AllGains position is lowered to the position closest to 15, as found in the
                // first preset.
                if (forceToFullOnGain)
                {
                    return;
                }

                var gain = mecoFeature.FeaturePresets.First().FindClosestPositionForGain(15d, 0);

                foreach (var feature in mecoFeature.FeaturePresets)
                {
                    foreach (var allGain in feature.AllGains)
                    {
                        allGain.Position = gain;
                    }
                }
            }
        }

        private static void InitializeFallDetection(IHearingAidController hearingAidController)
        {
            var emergency = hearingAidController.GetComponent<IEmergencyManagementFeature>();
            
            // Fall detection is enabled at Normal sensitivity on every device except CROS
            // transmitters.
            if (emergency != null && hearingAidController.VirtualHearingAid.HearingAidConfiguration.CrosDeviceType != CrosDeviceType.Transmitter)
            {
                emergency.IsFallDetectionEnabled?.SetPositionEvenIfDisabled(true);

                emergency.FallDetectionSensitivity?.SetPositionEvenIfDisabled(FallDetectionSensitivity.Normal);
            }
        }

        private static void InitializeAdvancedEnvironmentClassification(IHearingAidController hearingAidController)
        {
            var aec = hearingAidController.GetComponent<IAdvancedEnvironmentClassificationFeature>();
            if (aec != null)
            {
                aec.IsMachineEarToEarEnabled?.SetPositionEvenIfDisabled(false);

                aec.IsMusicEarToEarEnabled?.SetPositionEvenIfDisabled(false);

                aec.IsWindEarToEarEnabled?.SetPositionEvenIfDisabled(false);

                aec.IsAdvancedEnvironmentClassificationEarToEarEnabled?.SetPositionEvenIfDisabled(false);
            }

            var deviceType = hearingAidController.VirtualHearingAid.HearingAidConfiguration.CrosDeviceType;

            if (deviceType != CrosDeviceType.Transmitter)
            {
                var dirf = hearingAidController.GetComponent<IDirectionalityFeature>();

                if (dirf != null)
                {
                    dirf.IsDirectionalityEarToEarEnabled?.SetPositionEvenIfDisabled(false);
                }
            }

            // Only CROS transmitters have motion detection sync enabled. All other ear-to-ear
            // options are turned off.
            if (deviceType == CrosDeviceType.Transmitter && aec != null)
            {
                aec.IsMotionDetectionSyncEarToEarEnabled?.SetPositionEvenIfDisabled(true);
            }
        }

        private static void InitializeUserControl(IHearingAidController hearingAidController)
        {
            // OTC/PSAP styles keep their gesture ear-to-ear settings.
            if (hearingAidController.VirtualHearingAid.HearingAidConfiguration.Style.ToProductType() == ProductType.OtcPsap)
            {
                return;
            }

            var userControls = hearingAidController.GetComponent<IUserControlsFeature>();

            if (userControls != null)
            {
                foreach (var gestureAdjustment in userControls.Gestures)
                {
                    gestureAdjustment.Value?.EarToEarAdjustment?.SetPositionEvenIfDisabled(false);
                }
            }
        }

        private static void InitializeAccessories(IHearingAidController hearingAidController)
        {
            var accessories = hearingAidController.GetComponent<IAccessoriesFeature>();

            if (accessories == null) { return; }

            accessories.BleAccessories?.ClearAllStreamingAccessorySlotsPairingInfoData();
        }

        private static void InitializeGainAcclimatization(IHearingAidController hearingAidController)
        {
            var agf = hearingAidController.GetComponent<IGainAcclimationFeature>()?.AutomaticGainAcclimation;

            // Reset the aag model if needed
            if (agf?.IsEnabled.Position ?? false)
            {
                agf.Reset();
            }

            IEnvironmentsFeature environmentsFeature = hearingAidController.GetComponent<IEnvironmentsFeature>();
            var presetEnabledFeature = hearingAidController.GetComponent<IPresetEnabledFeature>();
            var isPresetFourEnabled = presetEnabledFeature?.IsPresetFourInRotation;
            if (environmentsFeature != null && isPresetFourEnabled != null)
            {
                // Preset index 3 is the fourth preset, and its environment decides whether preset
                // four stays in rotation.
                var presetFourEnvironment = environmentsFeature?.FeaturePresets[3]?.Environment;
                IsPresetFourInRotationDependsOnPresetFourEnvironmentRule.UpdatePosition(presetFourEnvironment.Position, isPresetFourEnabled, null);
            }
        }

        private static async Task InitializeDataLogAsync(IHearingAidController hearingAidController)
        {
            IBasicDataLogService dataLogService = hearingAidController.GetComponent<IBasicDataLogService>();

            // twisted IF statements aand functionality to deal with Yellowstone and later aids to enable the Datalog feature and clear the datalog, where as with bootstrap aids, the datalog was enabled/disabled via datalog feature and cleared through douple click IV.

            if (!hearingAidController.VirtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                // Bootstrap
                if (dataLogService != null)
                {
                    await dataLogService.ClearDataLogAsync().ConfigureAwait(false);
                }

                IDataLog dataLog = hearingAidController.GetComponent<IDataLog>();
                if (dataLog != null)
                {
                    await dataLog.EnableAsync().ConfigureAwait(false);
                }
            }
            else
            {
                // Yellowstone and up.
                if (dataLogService != null)
                {
                    // Clears both shadow and NVM
                    await dataLogService.ClearDataLogAsync().ConfigureAwait(false);
                }

                // Enable datalog on piccolo
                PRINOZO.VirtualFitting.Features.DataLog.IDataLogFeature dataLogFeature = hearingAidController.GetComponent<PRINOZO.VirtualFitting.Features.DataLog.IDataLogFeature>();
                if (dataLogFeature != null)
                {
                    dataLogFeature.IsDataLoggingEnabled.Position = true;
                    await hearingAidController.CommitFeatureChangesAsync(false).ConfigureAwait(false);
                }
            }
        }

        private static void InitializeAudiogramForBestFit(IHearingAidController hearingAidController, Side side, FittingFormulaName fittingFormulaName,
            ICategorizedLogger logger)
        {
            // the rule is that if there's no audiogram, or it's all zeroes, the best fit algorithms will fail
            // ideally the fitting application should recognize this and set to flat 50 and continue.

            IPatientInformationFeature patientInfoFeature = hearingAidController.GetComponent<IPatientInformationFeature>();

            IAudiogram audiogramForSide = patientInfoFeature.GetAudiogramForSide(side);
            // An audiogram that is missing data or invalid for the formula is replaced with a flat
            // 50 for every spectrum frequency, with other audiogram data kept.
            if (!audiogramForSide.IsValidForFittingFormula(fittingFormulaName))
            {
                ExtendCategorizedLogger.Info(logger, FormattableString.Invariant($"Invalid audiogram setting to flat 50"));
                var audiogramPoints = VirtualFitting.ComponentFramework.Data.AudiogramSpectrum.SpectrumDefinition.Frequencies
                    .Select(frequency => new AudiogramPoint(frequency, 50)).AsList();
                Audiogram modifiedAudiogram = new Audiogram(audiogramForSide) { AirConductionThresholds = new VirtualFitting.ComponentFramework.Data.AudiogramSpectrum(audiogramPoints) };
                patientInfoFeature.SetAudiogramForSide(side, modifiedAudiogram);
            }
        }

        // Note: This function should not be called when serializing to live aid since standard product will not have FittingFormulaEstat
        private static FittingFormulaName GetDefaultFittingFormulaForFactoryReset(IHearingAidConfiguration hearingAidConfiguration, bool isPiccolo)
        {
            // OTC/PSAP uses NAL-R. Otherwise Piccolo aids use Genesis and other aids use Estat.
            if (hearingAidConfiguration.Style == Style.OtcPsap)
            {
                return FittingFormulaName.Nalr;
            }

            return isPiccolo ? FittingFormulaName.Genesis : FittingFormulaName.Estat;
        }

        private void FireProgressChanged(ResetToFactorySettingsProgress resetToFactorySettingsProgress, Side side)
        {
            ProgressChanged?.Invoke(this, new ResetToFactorySettingsProgressEventArgs(resetToFactorySettingsProgress, side));
        }

        private static IDisposable BeginResetToFactorySettingsTransaction(IHearingAidController hac)
        {
            // A controller with no reset listeners yields an empty array, and the returned
            // transaction then disposes nothing. Each listener's transaction is opened in
            // component order, and all of them are closed together when the returned object is
            // disposed.
            IDisposable[] internalTransactions = hac.GetComponentsOfType<IResetToFactorySettingsListener>()?
                .Select(x => x.BeginResetToFactorySettingsTransaction())
                .ToArray();

            // Disposing the returned object ends every listener transaction opened above. A
            // listener that returned null is skipped rather than dereferenced.
            return new DisposableTransaction(() =>
            {
                if (internalTransactions != null)
                {
                    foreach (IDisposable transaction in internalTransactions)
                    {
                        transaction?.Dispose();
                    }
                }
            });
        }

        private static async Task UpdateIndicatorPhraseDataIfNecessaryAsync(IHearingAidController hearingAidController)
        {
            foreach (IIndicatorsFeaturePreset preset in hearingAidController.GetComponent<IIndicatorsFeature>().FeaturePresets)
            {
                // Each preset's memory-change phrase is reset to its default even when that
                // adjustment is disabled.
                IAdjustment<IndicatorPhrase> memoryChangePhrase = preset.Indicators[IndicatorEvent.MemoryChange].IndicatorPhrase;
                if (memoryChangePhrase != null)
                {
                    IndicatorPhrase defaultPhrase = preset.GetDefaultIndicatorPhrase();
                    memoryChangePhrase.SetPositionEvenIfDisabled(defaultPhrase);
                }
            }

            ISpeechLanguageLoadingServiceWithPhraseValidation speechLanguageLoadingService = hearingAidController.GetComponent<ISpeechLanguageLoadingServiceWithPhraseValidation>();

            // Phrase data is written only when the service exists and reports the data on the
            // device as invalid.
            bool isWriteNeeded = speechLanguageLoadingService != null;
            if (isWriteNeeded)
            {
                isWriteNeeded = !await speechLanguageLoadingService.IsVoicePhraseDataOnDeviceValidAsync().ConfigureAwait(false);
            }

            if (isWriteNeeded)
            {
                await speechLanguageLoadingService.WriteVoiceIndicatorsPhrasesToDeviceAsync().ConfigureAwait(false);
            }
        }
    }
}

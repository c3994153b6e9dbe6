/*
 * Declares a factory reset service that reports progress through four stages and returns a hearing
 * aid controller after resetting over a device connection. Further calls clear BLE bond keys and
 * accessory associations, either through a live controller or directly through firmware control.
 * The progress enum gives each stage a second name, so both sets of names map onto the same four
 * values.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Logging;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;

namespace PRINOZO.Fitting.Services.ResetToFactorySettings
{
    public enum ResetToFactorySettingsProgress
    {
        RebrandingDevice,
        FinalProgrammingInstrument,
        RestoringSavedSettings,
        ResetToFactorySettingsComplete,

        // 096 ResetToFactorySettings: the view's names for the service's four stages, in their order
        SendingResetToFactorySettingCommand = RebrandingDevice,
        /// <summary>
        /// Because aliases share values, putting both names of one stage into the same switch gives
        /// duplicate case labels, and ToString on a value may return either of its names.
        /// </summary>
        SuccessResetPacket = FinalProgrammingInstrument,
        Resetting = RestoringSavedSettings,
        Reset = ResetToFactorySettingsComplete,
    }

    public interface IResetToFactorySettingsService
    {
        event System.EventHandler<ResetToFactorySettingsProgressEventArgs> ProgressChanged;
        /// <summary>
        /// Only the connection, firmware control, repositories, data path, patient data and logger
        /// are required; every later parameter is an optional override that defaults to null.
        /// </summary>
        Task<IHearingAidController> ResetToFactorySettingsAsync(IDeviceConnection deviceConnection, IFirmwareControl firmwareControl, RepositoryContainer repositoryContainer, 
            ICommonDataPath commonDataPath, IPatientData patientData, Logger logger, IApplicationCache applicationCache = null, IFirmwareControlFactory firmwareControlFactory = null, 
            IHearingAidControllerFactory hearingAidControllerFactory = null, IFirmwareProtocolFactory firmwareProtocolFactory = null,
            IResetToFactoryMdaParameterProvider mdaParameterProvider = null, IThresholdKneepointParameterNameProvider thresholdKneepointParameterNameProviderOverride = null, 
            IInitialParameterValueProvider thresholdParameterValueProviderOverride = null, IIdentifyCommandFactory identifyCommandFactoryOverride = null, 
            ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>,EAModelCreationContext> eaModelDiscoveryMechanism = null,IHearingAidConfigurationFactory hearingAidConfigurationFactoryOverride = null);

        /// <summary>
        /// Two entry points clear the same kinds of data, one taking a live controller and one
        /// taking firmware control directly, and each accepts an optional logger.
        /// </summary>
        Task ClearBleBondKeysAndAccessoryAssociationsAsync(
            IHearingAidController liveHearingAidController,
            ICategorizedLogger categorizedLogger = null);

        Task ClearBleBondKeysAndAccessoryAssociationsForAPiccoloDeviceAsync(
            IFirmwareControl firmwareControl,
            ICategorizedLogger categorizedLogger = null);
    }
}

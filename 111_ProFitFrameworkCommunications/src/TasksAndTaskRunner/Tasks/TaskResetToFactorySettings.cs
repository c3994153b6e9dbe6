/*
 * Resets one side's hearing aid to factory settings while holding the device model's reset lock,
 * then hands the resulting hearing aid controller to the device model. When the firmware control
 * lacks an electro-acoustic model component, a simulated virtual hearing aid is built first and
 * its model is appended, so the reset service runs against firmware control that has that
 * component. Progress events from the reset service are subscribed only for the duration of the
 * call, re-tagged with this task's side and re-raised through ProgressChanged. After a successful
 * reset over a BLE security-manager connection with a wireless programmer, the stored bonds for
 * the device identity are deleted.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Fitting.Services.ResetToFactorySettings;
using PRINOZO.Fitting.Services.ResetToFactorySettings.Implementation;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    /// <summary>
    /// Task to reset a device to factory settings.
    /// </summary>
    public class TaskResetToFactorySettings : CommunicationsTask
    {
        /// <summary>
        /// The patient data provider.
        /// </summary>
        private readonly IPatientDataProvider _patientDataProvider;

        /// <summary>
        /// The Patient data
        /// </summary>
        private readonly PatientData _patientData;

        /// <summary>
        /// Event indicating the progress of the reset to factory settings.
        /// </summary>
        public event EventHandler<ResetToFactorySettingsProgressEventArgs>? ProgressChanged;

        /// <summary>
        /// The provider is read only when a virtual hearing aid must be built, while the patient
        /// data passed here is what the reset service itself receives.
        /// </summary>
        public TaskResetToFactorySettings(Side side, IPatientDataProvider patientDataProvider, PatientData patientData) : base(side)
        {
            _patientDataProvider = patientDataProvider;
            _patientData = patientData;
        }

        /// <summary>
        /// Resets the device to factory settings and updates the hearing aid controller.
        /// </summary>
        /// <param name="taskDataProvider">The task data provider.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var deviceModel = taskDataProvider.GetDeviceModel(Side);

            // Holding the lock for the whole sequence keeps model setup, reset and controller
            // update from interleaving with any other holder of the same lock on this device
            // model; disposing the lock result at the end of the using block releases it,
            // including when an exception escapes.
            using (await deviceModel.ResetToFactoryLock.LockAsync().ConfigureAwait(false))
            {
                // The branch is taken only when the electro-acoustic model component is not
                // already available, so a device that has one skips the simulation setup and the
                // extra version query below.
                if (!deviceModel.FirmwareControl.IsComponentSupported<IElectroAcousticModel>(false))
                {
                    var sqliteRepo = NGDataUtils.RepositoryContainer;
                    var commonDataPath = TeldeLiaDataPath.CommonInstance;
                    var patientData = _patientDataProvider.GetPatientData();
                    var digitalParameterAccess = deviceModel.FirmwareControl.GetComponent<IDigitalParameterAccess>();
                    // A new provider is built on every call;
                    // CreateSimulatedInitialParameterValueProvider shows the chain of simulated
                    // providers it wires together.
                    var simulatedInitialParameterValueProvider = CreateSimulatedInitialParameterValueProvider();

                    // Asks the device for its protocol interface version, which is converted and
                    // handed to the virtual hearing aid factory.
                    var lpiVersion = await taskDataProvider.GetPiccoloProtocolServices(Side).Programming.Lpi.GetVersionV1.GetVersionAsync().ConfigureAwait(false);

                    // Combines the binaural correction derived from the device model with the
                    // user's integer target preference setting.
                    var targetPreferences = new TargetPreferences(
                        TaskCreateMarketedHearingAidController.GetBinauralCorrection(deviceModel),
                        UserPreferencesManagerProxy.Manager.GetIntPreference(UserPreference.TargetPreference));

                    // The factory result is cast to VirtualHearingAidFactoryBase, so a factory of
                    // any other type throws InvalidCastException here, before any reset is
                    // attempted.
                    var virtualHearingAid = ((VirtualHearingAidFactoryBase)VhaUtils.CreateVhaFactory(commonDataPath, sqliteRepo)).CreateVirtualHearingAid(
                        deviceModel.MarketedHearingAidConfiguration.ToHearingAidConfigurationKey(),
                        deviceModel.FirmwareConfigurationVersion,
                        lpiVersion.ToLpiVersion(),
                        simulatedInitialParameterValueProvider,
                        digitalParameterAccess,
                        patientData,
                        targetPreferences,
                        0);

                    // Only the virtual hearing aid's electro-acoustic model is kept; attaching it
                    // before the reset call is what lets the reset service work on firmware
                    // control that lacked the component.
                    deviceModel.FirmwareControl.SetModelAndAppendModelDependentComponents(virtualHearingAid.ElectroAcousticModel);
                }

                var resetService = ResetToFactorySettingsService.Common;

                // Subscribed before the reset starts so no progress event is missed; the matching
                // removal in finally stops this task's handler from staying attached after the
                // reset completes or fails.
                resetService.ProgressChanged += ResetService_ProgressChanged;

                // Stays null if the reset throws, and null is then what the finally block passes
                // to the controller update.
                PRINOZO.Fitting.HearingAid.IHearingAidController? newHAC = null;

                try
                {
                    newHAC = await resetService.ResetToFactorySettingsAsync(
                        deviceModel.DeviceConnectionManager.DeviceConnection.InnerConnection,
                        deviceModel.FirmwareControl,
                        NGDataUtils.RepositoryContainer,
                        TeldeLiaDataPath.CommonInstance,
                        _patientData,
                        (Logger)Logger.Common()).ConfigureAwait(false);

                    // Update the ble bonds after a successful reset to factory
                    switch (deviceModel.DeviceConnectionManager.DeviceConnection.InnerConnection)
                    {
                        // Bond deletion runs only after the reset has returned, and only for a
                        // security-manager BLE connection combined with a wireless programmer;
                        // every other combination falls through without action.
                        case IBleSecurityManagerDeviceConnection bleConnection:

                            switch (deviceModel.ProgrammerModel)
                            {
                                case IWirelessProgrammerModel wirelessProgrammerModel:

                                    // If this throws, the catch logs it as a reset failure and
                                    // rethrows, but newHAC is already assigned, so the finally
                                    // block still installs the new controller.
                                    await wirelessProgrammerModel.DeleteAllStoredBondsForDeviceIdentityAsync(bleConnection.DeviceIdentity).ConfigureAwait(false);
                                    break;
                            }

                            break;
                    }
                }
                catch (Exception e)
                {
                    // Logs a warning carrying the side and the exception message, then rethrows
                    // the same exception so the caller still sees the failure.
                    var log = BasicLogManager.GetLogger(GetType());

                    log.Warn($"{log.MakeSummaryString($"ResetToFactory Failure ({Side})")} - {e.Message}");

                    throw;
                }
                finally
                {
                    // Ensure the HAC is updated even if there is a failure in reset to factory.
                    // The device may still have partially succeeded programming settings.
                    await deviceModel.GetDeviceModelComponent<IManageHearingAidController>().UpdateHearingAidControllerAsync(newHAC).ConfigureAwait(false);

                    // Removed after the controller update, so progress raised during that update
                    // is still forwarded.
                    resetService.ProgressChanged -= ResetService_ProgressChanged;
                }
            }
        }

        /// <summary>
        /// Assembles the simulated value chain: one memory block provider serves both the version
        /// provider and the default value provider, names resolve through the default resolver
        /// first and the fully qualified resolver second, and parameter sets come from the
        /// repository container.
        /// </summary>
        private static IInitialParameterValueProvider CreateSimulatedInitialParameterValueProvider()
        {
            var startingMemoryModel = new MdaBlockProvider(TeldeLiaDataPath.CommonInstance, ((Logger)Logger.Common()).BindCategory(typeof(TaskResetToFactorySettings)));

            var defaultValueProvider =
                new SimulationDefaultMdaValueProvider(
                    new SimulationMdaVersionProvider(startingMemoryModel, TeldeLiaDataPath.CommonInstance,
                        new DefaultFirmwareMetadataProvider(TeldeLiaDataPath.CommonInstance)),
                    startingMemoryModel,
                    new CompositeParameterNameResolver(new IParameterNameResolver[]
                    {
                        DefaultParameterNameResolver.Common,
                        FullyQualifiedParameterNameResolver.Common
                    }));

            return new SimulationDefaultInitialParameterValueProvider(
                NGDataUtils.RepositoryContainer.GetRepository<IParameterSetProvider>(),
                defaultValueProvider, new InstrumentValueTranslatorFactory(),
                new SimulationIdentityProvider(default),
                true);
        }

        /// <summary>
        /// Handles the progress changed event from the Reset To Factory Settings service.
        /// </summary>
        /// <param name="sender">Who raised the event.</param>
        /// <param name="e">Event Args of data included from the event.</param>
        private void ResetService_ProgressChanged(object? sender, ResetToFactorySettingsProgressEventArgs e)
        {
            // Only the completed stage is logged as a success; other progress stages are just
            // forwarded.
            if (e.ResetToFactorySettingsProgress == ResetToFactorySettingsProgress.ResetToFactorySettingsComplete)
            {
                var log = BasicLogManager.GetLogger(GetType());

                log.Info(log.MakeSummaryString($"ResetToFactory Success ({e.Side})"));
            }

            // Example: a task for Left that receives args for Right re-raises new args with Left
            // and the same progress stage; the success log above still reports the incoming side.
            if (e.Side != Side)
            {
                // Change the side provided in the event args.
                e = new ResetToFactorySettingsProgressEventArgs(e.ResetToFactorySettingsProgress, Side);
            }

            // The original sender is kept, and nothing is raised when no handler is subscribed.
            ProgressChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Reset to factory writes memory to the device and invalidates current test results, therefore
        /// it's a write task.
        /// </summary>
        public override bool IsWriteTask => true;
    }
}

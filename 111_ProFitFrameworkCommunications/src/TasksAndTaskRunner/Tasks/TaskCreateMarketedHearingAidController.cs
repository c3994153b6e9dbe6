/*
 * Builds the marketed hearing aid controller for one side and returns it as the task result. The
 * work is synchronous, so the result is wrapped in a completed task and the cancellation token is
 * never checked. When live fitting info was passed to the constructor, the controller reuses that
 * virtual hearing aid and carries over the pending parameter values of the existing controller.
 * Otherwise a translation app context, two discovery mechanisms and a fresh virtual hearing aid
 * factory are built from user preferences. Both paths use the same firmware control, patient data
 * and target preferences.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.App.HearingAid.TranslationSupport;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskCreateMarketedHearingAidController : CommunicationsTask<IMarketedHearingAidController>
    {
        /// <summary>
        /// Read only when the task executes, so the patient data reflects that moment rather than
        /// construction time.
        /// </summary>
        private readonly IPatientDataProvider _patientDataProvider;
        private readonly PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid _vha;
        private readonly IMarketedHearingAidController _mhac;

        /// <param name="lfi"> Fine to be null </param>
        public TaskCreateMarketedHearingAidController(Side side, IPatientDataProvider patientDataProvider, ILiveFittingInfo lfi) : base(side)
        {
            _patientDataProvider = patientDataProvider;
            // With no live fitting info, both cached objects stay null and the task builds
            // everything from scratch.
            if (lfi == null)
            {
                _vha = null;
                _mhac = null;
                return;
            }
            _vha = lfi.VirtualHearingAid;
            _mhac = lfi.MarketedHearingAidController;
        }

        protected override Task<IMarketedHearingAidController> ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken = default)
        {
            var deviceModel = taskDataProvider.GetDeviceModel(Side);
            var firmwareControl = taskDataProvider.GetFirmwareControl(Side);
            var repositoryContainer = NGDataUtils.RepositoryContainer;
            var commonDataPath = TeldeLiaDataPath.CommonInstance;
            var patientData = _patientDataProvider.GetPatientData();
            // Target preferences combine the binaural correction computed below with the MPO fit
            // level percentage preference.
            var targetPreferences = new TargetPreferences(GetBinauralCorrection(deviceModel), UserPreferencesManagerProxy.Manager.GetIntPreference(UserPreference.appPrefsFitLevelPercentageMPO));

            bool userInterfaceSupportsHearingMaskLevel = deviceModel.CommunicationsManager.FittingType != FittingType.UpdateFirmware;

            IMarketedHearingAidController mhac;

            // A non-null _vha selects the reuse path, which also reads the pending values from
            // _mhac.
            if (_vha != null)
            {
                mhac = new MarketedHearingAidControllerFactory()
                    .CreateForLiveAid(
                        firmwareControl,
                        _vha,
                        _mhac.HearingAidController.GetPendingParameterValues(),
                        patientData,
                        targetPreferences);
            }
            else
            {
                // The Locale preference is passed to the app context as the audiology space.
                var audiologySpace = UserPreferencesManagerProxy.Manager.GetStringPreference(UserPreference.Locale);
                var appContext = new PRINOZO.App.HearingAid.TranslationSupport.AppContext(
                    UserPreferencesManagerProxy.Manager.GetStringPreference(UserPreference.TargetAudience),
                    audiologySpace,
                    commonDataPath,
                    NGTranslationUtils.MelverexTranslations,
                    NGTranslationUtils.Dormerex2Translations);
                var fittingServiceDiscoveryMechanism = new AppFittingServiceReflectionDiscoveryMechanism(
                    appContext,
                    DiscoveryMechanism.GetFittingServiceDiscoveryMechanism());

                var virtualFittingServiceDiscoveryMechanism = new AppVirtualFittingServiceReflectionDiscoveryMechanism(
                    appContext,
                    DiscoveryMechanism.GetVirtualFittingServiceDiscoveryMechanism());

                // On this path a new virtual hearing aid factory takes the place of an existing
                // virtual hearing aid.
                var vhaFactory = VhaUtils.CreateVhaFactory(
                    commonDataPath,
                    repositoryContainer,
                    virtualFittingServiceDiscoveryMechanism);

                mhac = new MarketedHearingAidControllerFactory()
                .CreateForLiveAid(
                    firmwareControl,
                    vhaFactory,
                    patientData,
                    targetPreferences,
                    fittingServiceDiscoveryMechanism);
            }

            return Task.FromResult(mhac);
        }

        /// <summary>
        /// Returns 0 unless the fitting is binaural and at least one device model of the programmer
        /// is configured as a CROS receiver. In that case it returns the BinauralCorrection
        /// preference. For example, a binaural fitting with a CROS receiver and a preference of 3
        /// gives 3, and a monaural fitting gives 0 whatever the preference is.
        /// </summary>
        internal static int GetBinauralCorrection(IDeviceModel deviceModel)
        {
            int binauralCorrection = 0;
            if (deviceModel.CommunicationsManager.FittingSide == Components.FittingSide.Binaural)
            {
                bool hasCros = deviceModel.ProgrammerModel.DeviceModels.Any(dm =>
                {
                    var mhac = dm.MarketedHearingAidConfiguration;
                    // Device models without a marketed configuration count as not being a CROS
                    // receiver.
                    if (mhac == null) return false;
                    return mhac.CrosDeviceType == CrosDeviceType.CrosReceiver;
                });

                if (hasCros)
                {
                    binauralCorrection = UserPreferencesManagerProxy.Manager.GetIntPreference(UserPreference.BinauralCorrection); //It's BTE because that's what we label it, but it actually includes OTE as well. 
                }
            }

            return binauralCorrection;
        }

        public override bool IsWriteTask => false;
    }
}

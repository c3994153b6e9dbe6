/*
 * Wraps the left and right hearing-aid communication services so that a factory-reset screen can
 * build a reset task for one side and run it. The constructor reads each side's aid discovery data
 * and connection status services once from the communications service provider and stores them as
 * left/right pairs. It also builds patient data once. GetResetToFactorySettingsTaskForSide passes
 * that same patient data into every reset task it creates.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Directors.Wpf
{
    internal class ResetToFactorySettingsCommunicationsServicesProvider : IResetToFactorySettingsCommunicationsServicesProvider
    {
        private readonly ICommunicationsServiceProvider _communicationsServiceProvider;
        private readonly PatientData _patientData;

        public ResetToFactorySettingsCommunicationsServicesProvider(ICommunicationsServiceProvider communicationsServiceProvider)
        {
            _communicationsServiceProvider = communicationsServiceProvider;
            // The null-conditional access leaves a null pair entry when a side has no
            // ISideConnectionServices interface, which is why AidDiscoveryData has a nullable
            // element type.
            AidDiscoveryData = new Pair<IAidDiscoveryData>(
                _communicationsServiceProvider.GetSideInterface<ISideConnectionServices>(Side.Left)?.FittingAidDiscoveryData,
                _communicationsServiceProvider.GetSideInterface<ISideConnectionServices>(Side.Right)?.FittingAidDiscoveryData);
            ConnectionStatusServices = new Pair<ISideConnectionStatusServices>(
                _communicationsServiceProvider.GetSideInterface<ISideConnectionStatusServices>(Side.Left),
                _communicationsServiceProvider.GetSideInterface<ISideConnectionStatusServices>(Side.Right));
            // The birth date and gender are read once, here. Every task created later receives
            // this same PatientData instance.
            _patientData = new PatientData(BirthDateManager.GetBirthDate(false), GenderManager.GetGender());
        }

        public IReadOnlyPair<IAidDiscoveryData?> AidDiscoveryData { get; }
        public IReadOnlyPair<ISideConnectionStatusServices?> ConnectionStatusServices { get; }

        /// <summary>
        /// The fitting side is narrowed to a single Side through ToSide before it is handed to the
        /// task.
        /// </summary>
        public TaskResetToFactorySettings GetResetToFactorySettingsTaskForSide(FittingSide singleSide)
        {
            // When we get here, the aid discovery data must have been determined.
            return new TaskResetToFactorySettings(
                singleSide.ToSide(),
                PatientDataProvider.Instance,
                _patientData);
        }

        /// <summary>
        /// This is read through the communications manager on every access rather than being stored
        /// at construction.
        /// </summary>
        public ICommunicationsTaskRunner TaskRunner => _communicationsServiceProvider.CommunicationsManager.TaskRunner;
    }
}

/*
 * Describes the state machine that starts a fitting. It exposes run and cancel status, the fitting
 * side and type, and the communication, device and session objects for each side. It also supplies
 * a factory for its states. Stop halts it; TryCancel reports the outcome as a CancelResult.
 */
using System.Collections.Generic;
using ProFit.Application.MVC.Controllers;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.RemoteDeviceConnection;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;

namespace ProFit.Application.Main.StartFittingStateMachine
{
    public interface IStartFittingStateMachine
    {
        bool IsRunning { get; }
        CancelStatus CancelStatus { get; }

        FittingSide FittingSide { get; }
        FittingType? ContinuationFromFittingType { get; }
        FittingType FittingType { get; }
        IProgrammerModel ProgrammerModel { get; }
        ICommunicationsManager CommunicationsManager { get; }
        ICommunicationsUI CommunicationsUI { get; }
        IReadOnlyPair<IDeviceModel> ActiveDeviceModels { get; }
        IReadOnlyPair<IStartFittingAid> StartFittingAids { get; }
        IRemoteDevicesInformationProvider RemoteDevicesInformationProvider { get; }
        IPair<ISavedSessionHearingAidData> SourceSessionData { get; }

        /// <summary>
        /// SelectedSession, SessionCompatibleSide and InitialSessionSaveModel are the only settable
        /// members.
        /// </summary>
        IOfficeSystemFittingSession SelectedSession { get; set; }

        FittingSide SessionCompatibleSide { get; set; }

        /// <summary>
        /// Flags is a mutable HashSet, so each signal is held at most once and repeated adds change
        /// nothing.
        /// </summary>
        HashSet<StartFittingStateSignals> Flags { get; }

        IStartFittingStateFactory StateFactory { get; }

        SessionSaveModel InitialSessionSaveModel { get; set; }

        void Stop();
        CancelResult TryCancel();
    }
}

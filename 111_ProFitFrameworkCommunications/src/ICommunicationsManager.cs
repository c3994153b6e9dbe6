namespace ProFit.Framework.Communications
{
    using PRINOZO.Common.ComponentFramework.Data;
    using Nito.AsyncEx;
    using ProFit.Framework.Communications.Audiometer;
    using ProFit.Framework.Communications.Interfaces;
    using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;
    using ProFit.Framework.Communications.TasksAndTaskRunner;
    using ProFit.Framework.Components;
    using ProFit.RemoteProgramming.Interfaces;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents the base of a set of classes used to implement the communications manager pattern for fitting hearing aids.
    /// This takes the form of a set of different types. Each type gives access to a different level of the communications stack.
    /// This allows other parts of the code to bind to the level of the communications stack that is appropriate. Multiple
    /// implementations of this interface represent different communications technologies such as Wired, and Wireless.
    /// </summary>
    public interface ICommunicationsManager
    {
        /// <summary>
        /// Wired and wireless managers implement this contract; the members below are shared by
        /// both.
        /// </summary>
        IProgrammerModel ProgrammerModel { get; }
        ProgrammerStateMachine ProgrammerStateMachine { get; }
        /// <summary>
        /// This property is settable, so discovery loops should read it each time instead of
        /// caching it.
        /// </summary>
        bool ShouldProceedWithDiscovery { get; set; }
        ICommunicationsTaskRunner TaskRunner { get; }
        bool IsShuttingDown { get; }
        FittingType FittingType { get; }
        FittingSide FittingSide { get; }
        /// <summary>
        /// One event per side. Discovery for a side waits until that side's event is set.
        /// </summary>
        IReadOnlyPair<AsyncManualResetEvent> CanStartDiscoveryEvents { get; }

        /// <summary>
        /// Raised when shutdown begins; IsShuttingDown reports the same condition.
        /// </summary>
        event EventHandler ShutdownStarted;

        /// <summary>
        /// Starts shutdown without waiting for it to finish; use WaitForShutdownComplete to wait.
        /// </summary>
        void BeginShutdown();

        /// <summary>
        /// The shuttingDown flag lets teardown skip work that only matters if the application keeps
        /// running.
        /// </summary>
        Task TerminateFittingAsync(FittingSide side, bool shuttingDown);

        bool GetLastInstrumentConnectionStatus(Side side);

        IAidDiscoveryData GetFittingAidDiscoveryData(Side side);

        bool IsProgrammerConnected();

        bool IsLiveFittingActiveForEitherSide();

        /// <summary>
        /// These overloads take FittingSide or Side. The notifyUser overloads control whether the
        /// user sees the disconnected message.
        /// </summary>
        void ForceLiveDisconnectedMode(FittingSide side);
        void ForceLiveDisconnectedMode(FittingSide side, bool notifyUser);

        void ForceLiveDisconnectedMode(Side side);
        void ForceLiveDisconnectedMode(Side side, bool notifyUser);

        /// <summary>
        /// Moves the side to permanent disconnection, so in-flight changes no longer update it in
        /// real time.
        /// </summary>
        Task ForcePermanentLiveDisconnectedModeAsync(Side side);

        void ShowStandardDisconnectedMessageForDisconnectedSides();

        void ShowStandardDisconnectedMessage(FittingSide side);

        void HideStandardDisconnectedMessage(FittingSide side);

        /// <summary>
        /// The return value says whether the exception was handled. Callers rethrow or continue
        /// based on it.
        /// </summary>
        bool HandleExceptionIfNeeded(FittingSide side, Exception exception);
        bool HandleExceptionIfNeeded(Side side, Exception exception);

        bool HandleExceptionIfNeeded(FittingSide side, string errorMsg, Exception exception);

        IDeviceModel GetDeviceModel(Side side);

        Audiometer.IAudiometerManager GetAudiometerManager();

        string GetTranslatedGenericCommunicationsErrorMessage(FittingSide side);

        /// <summary>
        /// The remote session manager is passed in here because remote fitting relies on the
        /// programmer state machine.
        /// </summary>
        void StartProgrammerStateMachine(ICloudRemoteSessionConnectionManager remoteSessionConnectionManager);

        /// <summary>
        /// Check this before relying on ProgrammerStateMachine state.
        /// </summary>
        bool ProgrammerStateMachinesFullyStarted { get; }

        /// <summary>
        /// Returns the exception from shutdown instead of throwing it. A null result means nothing
        /// was captured.
        /// </summary>
        Exception WaitForShutdownComplete(bool showWaitDialog);

        /// <summary>
        /// postAction is supplied by the caller for follow-up work once the preset is activated.
        /// </summary>
        Task ActivatePresetAsync(Side side, int presetIndex, Action postAction);

        FeatureCommandAgent GetFeatureCommandAgent(Side side);

        /// <summary>
        /// Takes a cancellation token; the default means the wait cannot be cancelled.
        /// </summary>
        Task StopAllDiscoveryAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Records both the type and the sides so that later manager calls use the new fitting
        /// context.
        /// </summary>
        void UpdateStartFittingState(FittingType fittingType, FittingSide fittingSide);
    }
}

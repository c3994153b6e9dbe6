using System.Linq;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using ProFit.Application.FittingLogicCore.Managers;

namespace ProFit.Application.FittingLogicCore.AutoFit;

/// <summary>
/// Builds a new immutable <see cref="AdaptedAutoFitResult"/> based on the <see cref="PRINOZO.VirtualFitting.Features.MeasuredRealEarData.AutoFitResult"/>.
/// </summary>
public record AdaptedAutoFitResult
{
    /// <summary>
    /// Starts as NotRun so a side with no completed operation or measurement is distinguishable;
    /// OnMeasurementsCleared returns it to NotRun.
    /// </summary>
    public AutoFitState State { get; init; } = AutoFitState.NotRun;

    /// <summary>
    /// Takes the <see cref="AutoFitAnomalyFlags" /> flags from the <see cref="PRINOZO.VirtualFitting.Features.MeasuredRealEarData.AutoFitResult" /> model and convert to WPF <see cref="AdaptedAutofitAnomalies" />.
    /// </summary>
    public AdaptedAutofitAnomalies AnomalyInfo { get; init; } = new(AutoFitAnomalyFlags.None, AutoFitAnomalyFlags.None);

    /// <summary>
    /// Indicates if a new set of ideal coefficients was computed as a result of a new AutoFit result.
    /// </summary>
    public bool ModelUpdated { get; init; } = false;

    /// <summary>
    /// Indicates if the AcousticModelUpdateManager has been called to find the closest Target Match.
    /// </summary>
    public bool TargetMatchCompleted { get; init; } = false;

    /// <summary>
    /// Indicates if the connected instrument is one that can be used for AutoFit.
    /// </summary>
    public bool IsSupportedDeviceType { get; init; } = false;

    /// <summary>
    /// Indicates if the communication channel to the instrument is available.
    /// </summary>
    public bool IsInstrumentConnected { get; init; } = false;

    /// <summary>
    /// Indicates that the user attempt a run AutoFit and the instrument got disconnected during the operation.
    /// </summary>
    public bool WasLastAttemptDisconnected { get; init; } = false;

    /// <summary>
    /// Set back to Idle by both completion paths, so a subroutine is never left shown as running
    /// once an operation ends, whether or not the instrument stayed connected.
    /// </summary>
    public AutoFitSubroutineType RunningSubroutine { get; init; } = AutoFitSubroutineType.Idle;

    /// <summary>
    /// Indicates if AutoFit is the active back-end model regardless its actual state.
    /// </summary>
    public bool IsAutoFitEnabled { get; init; } = false;

    /// <summary>
    /// Indicates if in automatic mode.
    /// </summary>
    public bool IsAutoExperienceManagerEnabled { get; init; } = false;

    /// <summary>
    /// Tracks the initialization state of the Feedback Cancellation
    /// </summary>
    public FeedbackCancellerInitializationState FbcResult { get; init; } = FeedbackCancellerInitializationState.NotInitialized;

    /// <summary>
    /// Returns a new <see cref="AdaptedAutoFitResult"/> after an AutoFit operation has completed.
    /// </summary>
    public AdaptedAutoFitResult OnOperationCompleted() =>
        this with
        {
            State = AutoFitState.Run,
            RunningSubroutine = AutoFitSubroutineType.Idle
        };

    /// <summary>
    /// Returns a new <see cref="AdaptedAutoFitResult"/> after an AutoFit operation has completed.
    /// </summary>
    public AdaptedAutoFitResult OnDisconnectedDuringOperation() =>
        this with
        {
            State = AutoFitState.Run,
            WasLastAttemptDisconnected = !IsInstrumentConnected, // otherwise the WasLastAttemptDisconnected value would have been false before enter RunAutoFit()
            RunningSubroutine = AutoFitSubroutineType.Idle
        };

    /// <summary>
    /// Returns a new <see cref="AdaptedAutoFitResult"/> after a measurement is made with the given flags.
    /// </summary>
    public AdaptedAutoFitResult OnMeasurementMade(bool modelUpdated, AutoFitAnomalyFlags foundFlags)
    {
        // AdaptedAutofitAnomalies was not created because we have a flag combination, since not all flags are "anomalies", thus the UI can detect if there is an anomaly or not.
        var knownFlagsFound = foundFlags == AutoFitAnomalyFlags.None ? 
            AutoFitAnomalyFlags.None : 
            this.AnomalyInfo.GetCombinedAnomalyFlags();
        
        // Return the new result
        return this with
        {
            State = AutoFitState.Run,
            ModelUpdated = modelUpdated,
            TargetMatchCompleted = false,
            AnomalyInfo = new AdaptedAutofitAnomalies(foundFlags, knownFlagsFound)
        };
    }

    /// <summary>
    /// Returns a new <see cref="AdaptedAutoFitResult"/> after measurements are cleared.
    /// </summary>
    public AdaptedAutoFitResult OnMeasurementsCleared() =>
        this with
        {
            IsAutoFitEnabled = false,
            State = AutoFitState.NotRun,
            ModelUpdated = false,
            TargetMatchCompleted = false,
            AnomalyInfo = new AdaptedAutofitAnomalies(AutoFitAnomalyFlags.None, AutoFitAnomalyFlags.None)
        };
}

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using System;
using System.Threading.Tasks;
using static System.FormattableString;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    /// <summary>
    /// Provides functionality to perform post-processing operations as part of the update process.
    /// </summary>
    public class InjectedPostProcessingStep : FirmwareUpdateStepBase, IInjectedPostProcessingStep
    {
        /// <summary>
        /// Marked so the dependency framework also supplies the dependencies of the model step
        /// itself.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IElectroAcousticModelCreatingStep _electroAcousticModelCreatingStep;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Null means there is no client code; execution then only logs.
        /// </summary>
        private Func<IFirmwareUpdatePostProcessingState, Task> _injectedFunc { get; set; }

        /// <summary>
        /// Indicates if this step may, though not necessarily will, be skipped during recovery after a disconnect.
        /// If true the step may get a chance to execute again, otherwise it is just skipped.
        /// </summary>
        public override bool CanBeSkippedOnRecovery { get; } = true;

        /// <summary>
        /// Gets the client progress to be reported after execution of the step.
        /// Null indicates no progress reporting for the step is expected.
        /// </summary>
        public override FirmwareUpdateProgress? Progress { get; } = FirmwareUpdateProgress.PostProcessing;

        /// <summary>
        /// Initializes a new instance of the <see cref="InjectedPostProcessingStep"/> class and optionally injects an execution function at the same time.
        /// </summary>
        /// <param name="electroAcousticModelCreatingStep">A step providing EA model creation functionality for the target version.</param>
        /// <param name="injectedFunc">
        /// An optional function to inject. If null, the constructed instance can't do anything useful.
        /// The function must receive an <see cref="IFirmwareUpdatePostProcessingState"/> instance and does not return a value.
        /// </param>
        public InjectedPostProcessingStep(IElectroAcousticModelCreatingStep electroAcousticModelCreatingStep, Func<IFirmwareUpdatePostProcessingState, Task>? injectedFunc = null)
        {
            // The model step is required even when no function is injected, so a missing
            // dependency fails at construction rather than during an update.
            _electroAcousticModelCreatingStep = electroAcousticModelCreatingStep.ThrowIfNull(nameof(electroAcousticModelCreatingStep));
            _injectedFunc = injectedFunc;
        }

        /// <summary>
        /// Defines actual execution of the step.
        /// Must throw any errors the execution reports.
        /// </summary>
        /// <param name="updateState">
        /// All the state information related to the actual update process.
        /// For example the initial fitting and all the memory values read from the device can be acquired from here.
        /// </param>
        /// <remarks>
        /// If the injected function is null, this methods just does nothing quietly.
        /// </remarks>
        /// <returns>An asynchronous task.</returns>
        public override async Task ExecuteStepAsync(IFirmwareUpdateState updateState)
        {
            updateState.ThrowIfNull(nameof(updateState));

            // The EA model is only built when there is client code to receive it, so the
            // no-function case does no device or model work.
            if (_injectedFunc != null)
            {
                var eaModel = await _electroAcousticModelCreatingStep.GetTargetElectroAcousticModelAsync().ConfigureAwait(false);
                // Client code sees only the target parameter access, EA model, versions and value
                // provider, not the full update state.
                IFirmwareUpdatePostProcessingState state = new FirmwareUpdatePostProcessingState(updateState.TargetParameterAccess, eaModel, updateState.TargetVersion, updateState.TargetConfigurationVersion,
                    updateState.ParameterSetValueProvider);

                _logger?.Info(Invariant($"Executing client provided post processing code."));

                // Exceptions from the client function are not caught here and propagate, so a
                // failing client function fails the step.
                await _injectedFunc(state).ConfigureAwait(false);
            }
            else
            {
                // Logged rather than thrown, so an instance built without a function completes the
                // step as a no-op.
                _logger?.Info(Invariant($"No client post processing code found."));
            }
        }
    }
}

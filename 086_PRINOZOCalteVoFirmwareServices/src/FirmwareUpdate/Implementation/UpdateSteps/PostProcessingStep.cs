using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System.Linq;
using System.Threading.Tasks;
using static System.FormattableString;
using IHearingAidConfiguration = PRINOZO.TeldeLia.Definition.ProductStructures.IHearingAidConfiguration;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    /// <summary>
    /// Provides functionality to perform post-processing operations as part of the update process.
    /// </summary>
    public class PostProcessingStep : PostProcessingStepBase
    {
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        [NeedsDependency]
        private readonly IProductUpdatePath _productUpdatePath;

        /// <summary>
        /// Marked so the dependency framework also supplies the dependencies of the model step
        /// itself.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IElectroAcousticModelCreatingStep _electroAcousticModelCreatingStep;

        /// <summary>
        /// Initializes a new instance of the <see cref="PostProcessingStep"/> class.
        /// </summary>
        /// <param name="processorDataPath">Provides the postprocessor data loaded from a post processing package.</param>
        /// <param name="electroAcousticModelCreatingStep">A step providing EA model creation functionality for the target version.</param>
        public PostProcessingStep(ProcessorPath processorDataPath, IElectroAcousticModelCreatingStep electroAcousticModelCreatingStep) : base(processorDataPath)
        {
            _electroAcousticModelCreatingStep = electroAcousticModelCreatingStep.ThrowIfNull(nameof(electroAcousticModelCreatingStep));
        }

        /// <summary>
        /// Defines actual execution of the step.
        /// Must throw any errors the execution reports.
        /// </summary>
        /// <param name="updateState">
        /// All the state information related to the actual update process.
        /// For example the initial fitting and all the memory values read from the device can be acquired from here.
        /// </param>
        /// <returns>An asynchronous task.</returns>
        public override async Task ExecuteStepAsync(IFirmwareUpdateState updateState)
        {
            _logger.Info("Starting post-processing operations.");

            var parameterAccess = updateState.TargetParameterAccess;
            // Falls back to the source configuration when the target marketed version or its
            // configuration is missing; both can be null, and the null is passed on unchanged.
            IHearingAidConfiguration hearingAidConfiguration = _productUpdatePath.TargetMarketedVersion?.MarketedHearingAidConfiguration ?? _productUpdatePath.SourceMarketedVersion?.MarketedHearingAidConfiguration;
            var eaModel = await _electroAcousticModelCreatingStep.GetTargetElectroAcousticModelAsync().ConfigureAwait(false);

            // Values are computed against the live device values for every available preset, so
            // changes must be computed before anything is written.
            var changes = await GetDigitalTargetParameterValueChangesAsync(parameterAccess.AvailablePresetIndices, hearingAidConfiguration,
                updateState.ParameterSetValueProvider, new LiveDeviceParameterValueSource(parameterAccess), updateState.TargetConfigurationVersion, eaModel).ConfigureAwait(false);

            _logger.Debug(Invariant($"Writing and committing {changes.Count} parameter values."));
            // Mirrored parameters are written to their mirrors as well; all changes are written
            // before the single commit below, so the device never holds a partial set from this
            // step.
            parameterAccess.WriteValues(changes, MirroredParameterOption.WriteMirroringNeeded, false);
            // Nothing reaches the device until this commit; an exception thrown earlier leaves the
            // written values uncommitted.
            await parameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

            _logger.Info("Finished post-processing operations.");
        }
    }
}

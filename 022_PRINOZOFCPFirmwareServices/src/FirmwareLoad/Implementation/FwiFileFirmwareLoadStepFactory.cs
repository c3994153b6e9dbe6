/*
 * Turns each operation of an FWI firmware image into an IFirmwareLoadStep.
 * GetFirmwareLoadStepsAsync walks GetAllOperations in order and calls CreateStep for each one.
 * CreateStep parses the operation's Action text into a FirmwareLoadAction, switches on it, and
 * passes the operation's description to the step it builds. Only LoadImage needs more: it finds
 * the image by id and builds that image's conditional image factory from the logger, directory
 * service and provider this factory holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Steps;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation
{
    /// <summary>
    /// Makes the load steps of an FWI firmware image: one step for each operation the image lists, in its order, the
    /// operation's action naming the step (a FirmwareLoadAction) and a load operation naming the image it writes.
    /// Actions that no step carries out (Backup, WriteParameterValues) are refused.
    /// </summary>
    public class FwiFileFirmwareLoadStepFactory : IFwiStepFactory
    {
        private readonly ICategorizedLogger _logger;
        private readonly IDirectoryService _directoryService;
        private readonly IConditionalImageFactoryProvider _conditionalImageFactoryProvider;

        /// <summary>
        /// Only the logger has no fallback. A null directory service falls back to
        /// DirectoryService.Common, and a null provider to a new
        /// FwiFileConditionalImageFactoryProvider.
        /// </summary>
        public FwiFileFirmwareLoadStepFactory(ICategorizedLogger logger, IDirectoryService directoryService = null,
            IConditionalImageFactoryProvider conditionalImageFactoryProviderOverride = null)
        {
            _logger = logger.ThrowIfNull(nameof(logger));
            _directoryService = directoryService ?? DirectoryService.Common;
            _conditionalImageFactoryProvider = conditionalImageFactoryProviderOverride ?? new FwiFileConditionalImageFactoryProvider();
        }

        public Task<IReadOnlyList<IFirmwareLoadStep>> GetFirmwareLoadStepsAsync(IFwiFirmwareImage fwiFirmwareImage)
        {
            fwiFirmwareImage.ThrowIfNull(nameof(fwiFirmwareImage));
            // ToList builds every step right away, and the method is not async. An unknown action
            // or a bad image id therefore throws from this call itself, not through the returned
            // task.
            IReadOnlyList<IFirmwareLoadStep> steps = fwiFirmwareImage.GetAllOperations()
                .Select(operation => CreateStep(operation, fwiFirmwareImage))
                .ToList();
            return Task.FromResult(steps);
        }

        private IFirmwareLoadStep CreateStep(Operation operation, IFwiFirmwareImage fwiFirmwareImage)
        {
            // Case is ignored, so "loadimage" parses as LoadImage. A numeric string such as "99"
            // also parses even if no member has that value, and it then reaches the default case.
            // A null Action fails to parse and throws here.
            if (!Enum.TryParse(operation.Action, true, out FirmwareLoadAction action))
            {
                throw new NotSupportedException($"The firmware image {fwiFirmwareImage.FullPath} has an unknown load action '{operation.Action}'.");
            }

            switch (action)
            {
                case FirmwareLoadAction.DevicePreparation:
                    return new DevicePreparationStep(operation.Description);
                case FirmwareLoadAction.LoadImage:
                    // Single throws unless exactly one defined image has the operation's ImageId,
                    // so a missing or duplicated id stops the whole step list.
                    var image = fwiFirmwareImage.GetDefinedImages().Single(definedImage => definedImage.Id == operation.ImageId);
                    return new LoadImageStep(operation.Description,
                        image.GetConditionalImageFactory(fwiFirmwareImage.FullPath, _logger, _conditionalImageFactoryProvider, _directoryService));
                case FirmwareLoadAction.VerifyImage:
                    return new VerifyStep(operation.Description);
                case FirmwareLoadAction.Restore:
                    return new RestoreStep(operation.Description);
                case FirmwareLoadAction.Reboot:
                    // The rebooted device drops its link; the reconnect step opens a new connection.
                    return new DeviceRebootStep(true, operation.Description);
                case FirmwareLoadAction.Reconnect:
                    return new ReconnectStep(false, operation.Description);
                case FirmwareLoadAction.Complete:
                    return new FirmwareLoadCompleteStep(operation.Description);
                // Reached by defined actions that have no case above, and by numbers that parsed
                // without naming a member.
                default:
                    throw new NotSupportedException($"No firmware load step carries out the action {action} of {fwiFirmwareImage.FullPath}.");
            }
        }
    }
}

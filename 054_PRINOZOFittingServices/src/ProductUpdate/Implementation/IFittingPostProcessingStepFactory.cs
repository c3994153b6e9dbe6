/*
 * Creates the post-processing step for platform updates from the firmware updater, the source
 * firmware version, a virtual hearing aid factory and the target configuration. The update service
 * then swaps this step into the updater's steps.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;

namespace PRINOZO.Fitting.Services.ProductUpdate.Implementation
{
    public interface IFittingPostProcessingStepFactory
    {
        IPostProcessingStep CreatePostProcessingStep(IFirmwareUpdater firmwareUpdater, FirmwareVersion sourceFirmwareVersion, VirtualFitting.HearingAid.Factory.IVirtualHearingAidFactory virtualHearingAidFactory, IMarketedHearingAidConfiguration targetHearingAidConfiguration);
    }
}

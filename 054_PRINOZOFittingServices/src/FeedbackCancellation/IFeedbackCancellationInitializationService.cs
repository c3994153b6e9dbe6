using System;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;

namespace PRINOZO.Fitting.Services.FeedbackCancellation
{
    public enum DirectionalityMode
    {
        /// <summary>
        /// XmlEnum names are kept equal to the member names, so renaming a member does not change
        /// the serialized text.
        /// </summary>
        [XmlEnum(Name = "Omni")]
        Omni,
        [XmlEnum(Name = "Directional")]
        Directional
    }

    public interface IFeedbackCancellationInitializationService : IFittingService
    {
        Task ClearFeedbackCancellationSettingsAsync();

        Task<FeedbackCancellationResult> InitializeFeedbackCancellerOnThisSideAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Returns one result per side as a tuple. The other side is reached through its own
        /// service instance.
        /// </summary>
        Task<(FeedbackCancellationResult thisDeviceResult, FeedbackCancellationResult otherDeviceResult)> InitializeFeedbackCancellerOnBothSidesAsync(CancellationToken cancellationToken, IFeedbackCancellationInitializationService otherSideFeedbackCancellationInitializationService);

        /// <summary>
        /// Reports the state of the initialization on this device.
        /// </summary>
        FeedbackCancellerInitializationState DeviceInitializationState { get; }

        event EventHandler<FeedbackCancellationProgressEventArgs> ProgressChanged;

        bool HasDirectionalMic { get; }

        FeedbackCancellerDiagnosticData FeedbackCancellerDiagnosticData { get; }

        /// <summary>
        /// The bulk delay is set only when needed, as the method name states, and
        /// DisableFBCBulkDelayParameterAsync turns it off.
        /// </summary>
        Task SetFBCBulkDelayParameterIfNecessaryAsync();

        Task DisableFBCBulkDelayParameterAsync();
    }

    internal interface IInternalFeedbackCancellationService
    {
        /// <summary>
        /// treatAsRetry and side let internal callers re-run initialization for one ear.
        /// </summary>
        Task<FeedbackCancellationResult> InitializeFeedbackCancellerInternalAsync(CancellationToken cancellationToken, bool treatAsRetry, Side side);
    }
}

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

    /// <summary>
    /// The members that stand in both declarations of this interface are kept in
    /// FeedbackCancellationInitializationService.cs.
    /// </summary>
    public partial interface IFeedbackCancellationInitializationService : IFittingService
    {
        event EventHandler<FeedbackCancellationProgressEventArgs> ProgressChanged;
    }
}

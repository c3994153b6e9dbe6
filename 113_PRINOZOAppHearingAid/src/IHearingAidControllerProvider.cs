using PRINOZO.Fitting.HearingAid;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// Provides a hearing aid controller.
    /// </summary>
    public interface IHearingAidControllerProvider
    {
        /// <summary>
        /// Gets the hearing aid controller.
        /// </summary>
        IHearingAidController GetHearingAidController { get; }
    }
}

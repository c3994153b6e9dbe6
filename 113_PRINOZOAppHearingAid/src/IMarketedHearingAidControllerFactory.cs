namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// Creates marketed hearing aid controllers for live aids, saved sessions and simulation.
    /// </summary>
    public interface IMarketedHearingAidControllerFactory
    {
    }
}

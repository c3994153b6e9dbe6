namespace PRINOZO.Fitting.Binaural.HearingAid
{
    /// <summary>
    /// A left/right hearing aid controller pair.
    /// </summary>
    public interface IBinauralHearingAidController
    {
    }
}

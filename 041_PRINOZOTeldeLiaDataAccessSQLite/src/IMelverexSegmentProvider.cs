namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    /// <summary>
    /// Names the release program (segment) a hearing aid configuration belongs to.
    /// </summary>
    public interface IMelverexSegmentProvider
    {
        string GetProgram(int hearingAidConfigurationId);
    }
}

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// The logical parameter interface versions a hearing aid configuration supports with a
    /// firmware configuration.
    /// </summary>
    public interface ILogicalParameterInterfaceVersionDataProvider
    {
        LogicalParameterInterfaceVersionDataRecord GetLogicalParameterInterfaceVersionDataWithFirmwareConfig(int hearingAidConfigurationId, string firmwareConfigString);
    }
}

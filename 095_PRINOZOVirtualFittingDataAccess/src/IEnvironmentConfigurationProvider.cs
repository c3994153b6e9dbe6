using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Reads the default environment of each preset index of a hearing aid configuration.
    /// </summary>
    public interface IEnvironmentConfigurationProvider
    {
        IEnvironmentConfiguration GetEnvironmentConfiguration(int hearingAidConfigurationId);
    }
}

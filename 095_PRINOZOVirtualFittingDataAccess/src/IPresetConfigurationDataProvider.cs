using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Reads which capabilities each preset index of a hearing aid configuration has.
    /// </summary>
    public interface IPresetConfigurationDataProvider
    {
        IPresetConfiguration GetPresetConfiguration(int hearingAidConfigurationId);
    }
}

using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// The channels of a hearing aid configuration: firmware, fine tuning, quick fit, music,
    /// tinnitus and real-time data channels with their frequencies.
    /// </summary>
    public interface IChannelConfigurationDataProvider
    {
        IChannelConfiguration GetChannelConfiguration(int hearingAidConfigurationId);
    }
}

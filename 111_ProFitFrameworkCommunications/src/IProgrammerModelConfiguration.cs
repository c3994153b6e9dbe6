/*
 * Sets up the device models for a given communications manager.
 */
namespace ProFit.Framework.Communications
{
    public interface IProgrammerModelConfiguration
    {
        void InitializeDeviceModels(ICommunicationsManager communicationsManager);
    }
}

/*
 * Builds the concrete DeviceModel for one side, bound to the given communications manager.
 */
namespace ProFit.Framework.Communications
{
    using PRINOZO.Common.ComponentFramework.Data;

    public interface IDeviceModelFactory
    {
        DeviceModel GetDeviceModel(Side side, ICommunicationsManager communicationsManager);
    }
}

/*
 * Read-only view of a device's identifier and its display name.
 */
namespace ProFit.Resources.GlobalResources
{
    public interface IDeviceName
    {
        string ID { get; }
        string Name { get; }
    }
}

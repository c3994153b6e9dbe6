/*
 * Groups the AFS, device and LPI programming sub-services as read-only properties.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IProgrammingService
    {
        IAfsSubService Afs { get; }
        IDeviceSubService Device { get; }
        ILpiSubService Lpi { get; }
    }
}

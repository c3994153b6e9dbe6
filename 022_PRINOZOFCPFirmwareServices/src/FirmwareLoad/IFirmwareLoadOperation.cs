/*
 * Describes one firmware load operation by action, description and image id.
 */
namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public interface IFirmwareLoadOperation
    {
        string Action { get; }
        string Description { get; }
        string ImageId { get; }
    }
}

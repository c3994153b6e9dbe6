/*
 * A firmware loader backed by an FWI file that exposes its shared load data and the image it loads
 * from.
 */
namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public interface IFwiFirmwareLoader : IFirmwareLoader
    {
        IFirmwareLoadSharedData FirmwareLoadSharedData { get; }

        System.Threading.Tasks.Task<IFwiFirmwareImage> GetFwiFirmwareImageAsync();
    }
}

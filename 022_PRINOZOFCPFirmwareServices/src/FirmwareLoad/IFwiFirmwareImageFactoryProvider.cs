/*
 * Creates an FWI image factory for a given file path, together with the directory service it is to
 * use.
 */
using PRINOZO.Common.Serialization;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public interface IFwiFirmwareImageFactoryProvider
    {
        IFwiFirmwareImageFactory GetFwiFirmwareImageFactory(string fwiFilePath, IDirectoryService directoryService);
    }
}

/*
 * Adds firmware update lookup to physical programmer information: an availability flag, a tuple
 * with the version and download page location, and an async retrieval call.
 */
namespace ProFit.Framework.Communications.Interfaces;

public interface IFirmwareUpdatablePhysicalProgrammerInformation
    : IPhysicalProgrammerInformation
{
    bool IsFirmwareUpdateAvailable { get; }

    (string firmwareUpdateVersionAvailable, string firmwareDownloadPageLocation) FirmwareUpdateInformation { get; }

    Task RetrieveFirmwareUpdateInformationAsync();
}

/*
 * Adds firmware version, supported and discontinued flags, and an async firmware read to
 * programmer information.
 */
namespace ProFit.Framework.Communications.Interfaces;

public interface IPhysicalProgrammerInformation : IProgrammerInformation
{
    string FirmwareVersion { get; }
    bool IsSupported { get; }
    bool IsDiscontinued { get; }
    Task RetrieveFirmwareInformationAsync();
}

using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Commands
{
    public interface IGetProgrammerFirmwareVersionCommand
    {
        Version ProgrammerFirmwareVersion { get; }

        Task<Version> GetProgrammerFirmwareVersionAsync();

        /// <summary>
        /// Whether the programmer's firmware is recent enough to be used.
        /// </summary>
        Task<bool> GetIsFirmwareSupportedAsync();
    }
}

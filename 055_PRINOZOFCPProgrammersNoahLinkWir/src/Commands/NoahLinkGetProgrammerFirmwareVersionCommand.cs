using System;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.Commands;

namespace PRINOZO.FCP.Programmers.NoahLinkWired.Commands
{
    /// <summary>
    /// The NOAHlink kernel version read at log-in, given as the programmer's firmware version.
    /// </summary>
    public class NoahLinkGetProgrammerFirmwareVersionCommand : IGetProgrammerFirmwareVersionCommand
    {
        private readonly string _kernelVersion;

        public NoahLinkGetProgrammerFirmwareVersionCommand(string kernelVersion)
        {
            _kernelVersion = kernelVersion;
        }

        public Version ProgrammerFirmwareVersion => Version.Parse(_kernelVersion);

        public Task<Version> GetProgrammerFirmwareVersionAsync() => Task.FromResult(ProgrammerFirmwareVersion);

        /// <summary>
        /// An unsupported kernel already fails the log-in, so an open programmer is supported.
        /// </summary>
        public Task<bool> GetIsFirmwareSupportedAsync() => Task.FromResult(true);
    }
}

using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Commands;
using PRINOZO.FCP.Programmers.HiPro.Wrapper;

namespace PRINOZO.FCP.Programmers.HiPro.Commands
{
    /// <summary>
    /// Reads the firmware version and serial number that the HI-PRO reports about itself.
    /// </summary>
    public class HiProGetProgrammerInfoCommand : IGetProgrammerFirmwareVersionCommand, IGetProgrammerSerialNumberCommand
    {
        private readonly IHiProWrapper _hiPro;

        public HiProGetProgrammerInfoCommand(IHiProWrapper hiPro)
        {
            _hiPro = hiPro.ThrowIfNull(nameof(hiPro));
        }

        public Version ProgrammerFirmwareVersion => GetProgrammerFirmwareVersionAsync().AwaitSynchronously();

        public string ProgrammerSerialNumber => GetProgrammerSerialNumberAsync().AwaitSynchronously();

        public async Task<Version> GetProgrammerFirmwareVersionAsync()
        {
            var version = await _hiPro.GetVersionAsync().ConfigureAwait(false);
            return Version.Parse(version.Version);
        }

        /// <summary>
        /// Every HI-PRO that answers is usable; there is no minimum firmware.
        /// </summary>
        public Task<bool> GetIsFirmwareSupportedAsync() => Task.FromResult(true);

        public async Task<string> GetProgrammerSerialNumberAsync()
        {
            var version = await _hiPro.GetVersionAsync().ConfigureAwait(false);
            return version.SerialNumber;
        }
    }
}

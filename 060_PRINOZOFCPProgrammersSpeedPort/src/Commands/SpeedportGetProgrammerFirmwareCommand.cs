/*
 * Exposes the programmer's firmware version and a support check to the connection's command set.
 * The version is read from the SDK as text for the stored device path.
 */
using PRINOZO.FCP.Programmers.Commands;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interfaces;
using System;
using System.Threading.Tasks;
using YAXLib;

namespace PRINOZO.FCP.Programmers.SpeedPort.Commands
{
    public class SpeedportGetProgrammerFirmwareCommand : IGetProgrammerFirmwareVersionCommand
    {
        private readonly ISpeedPortProgrammer programmer;
        private readonly string devicePath;

        public SpeedportGetProgrammerFirmwareCommand(ISpeedPortProgrammer programmer, string devicePath)
        {
            this.programmer = programmer;
            this.devicePath = devicePath;
        }

        /// <summary>
        /// Each read queries the SDK and parses the text with Version(string). A null string or
        /// text that is not two to four dot-separated numbers throws. For example, "1.2.3" gives
        /// major 1, minor 2 and build 3.
        /// </summary>
        public Version ProgrammerFirmwareVersion
        {
            get
            {
                string version = programmer.GetEmbeddedSoftwareVersion(devicePath);

                return new Version(version);
            }
        }

        /// <summary>
        /// Reports support as true regardless of the version.
        /// </summary>
        public Task<bool> GetIsFirmwareSupportedAsync()
        {
            return Task.FromResult(true);
        }

        public Task<Version> GetProgrammerFirmwareVersionAsync()
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Exposes the programmer's serial number to the connection's command set by asking the SDK for the
 * stored device path.
 */
using PRINOZO.FCP.Programmers.Commands;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interfaces;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.SpeedPort.Commands
{
    public class SpeedportGetProgrammerSerialNumberCommand : IGetProgrammerSerialNumberCommand
    {
        private readonly ISpeedPortProgrammer programmer;
        private readonly string devicePath;

        public SpeedportGetProgrammerSerialNumberCommand(ISpeedPortProgrammer programmer, string devicePath)
        {
            this.programmer = programmer;
            this.devicePath = devicePath;
        }

        /// <summary>
        /// Nothing is cached, so repeated reads repeat the SDK query and may differ if the SDK
        /// answer changes.
        /// </summary>
        public string ProgrammerSerialNumber
        {
            get
            {
                return programmer.GetSerialNumber(devicePath);
            }
        }

        public Task<string> GetProgrammerSerialNumberAsync()
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Binds a programmer to one device path so a reset needs no arguments. Reset forwards to the
 * programmer and returns its result unchanged.
 */
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interfaces;

namespace PRINOZO.FCP.Programmers.SpeedPort.Commands
{
    /// <summary>
    /// Resets the Speedport at the device path.
    /// </summary>
    public class SpeedportResetCommand
    {
        private readonly ISpeedPortProgrammer programmer;
        private readonly string devicePath;

        public SpeedportResetCommand(ISpeedPortProgrammer programmer, string devicePath)
        {
            this.programmer = programmer;
            this.devicePath = devicePath;
        }

        public bool Reset()
        {
            return programmer.Reset(devicePath);
        }
    }
}

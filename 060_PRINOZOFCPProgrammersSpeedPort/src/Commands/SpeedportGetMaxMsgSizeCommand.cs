/*
 * Reports the programmer's maximum message size in bytes by asking the SDK programmer for the
 * stored device path. Nothing is cached, so every read of the property is a fresh SDK call.
 */
using PRINOZO.FCP.Programmers.Commands;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interfaces;

namespace PRINOZO.FCP.Programmers.SpeedPort.Commands
{
    public class SpeedportGetMaxMsgSizeCommand : IMaximumMessageSizeCommand
    {
        private readonly ISpeedPortProgrammer programmer;
        private readonly string devicePath;

        public SpeedportGetMaxMsgSizeCommand(ISpeedPortProgrammer programmer, string devicePath)
        {
            this.programmer = programmer;
            this.devicePath = devicePath;
        }

        public uint MaximumMessageSizeBytes
        {
            get
            {
                return programmer.GetMaxMsgSize(devicePath);
            }
        }
    }
}

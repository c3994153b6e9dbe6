/*
 * Turns a sine generator on or off by sending the same one-byte command, 0x0B by default, and
 * records the new state through the base class. It is marked as a hidden command with Unsafe set.
 */
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    [HiddenCommand(Unsafe = true)]
    public class ToggleSineGeneratorCommand : SineGeneratorCommand
    {
        public ToggleSineGeneratorCommand(byte commandCode = 0x0B) : base(commandCode)
        {
        }

        public override bool IsSineGeneratorActive
        {
            get
            {
                return base.IsSineGeneratorActive;
            }

            set
            {
                // Setting the current value sends nothing. Otherwise one byte is sent per change,
                // because that byte carries no on or off value.
                if (IsSineGeneratorActive == value)
                {
                    return;
                }

                SlaveCommandExecutor.ExecuteSlaveCommand(new[] { SineGeneratorCommandCode });
                LogAndSetStatusChanged(value);
            }
        }
    }
}

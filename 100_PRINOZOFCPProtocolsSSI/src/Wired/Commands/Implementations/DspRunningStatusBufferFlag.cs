/*
 * Reports whether the DSP is running from one status bit, 0x0100 by default, read through the base
 * class's IsStatusSet.
 */
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class DspRunningStatusBufferFlag : BitFlagStatusEntry, IDspRunningStatus
    {
        public DspRunningStatusBufferFlag(ulong bit = 0x0100)
            : base(bit)
        {
        }

        public bool IsDspRunning
        {
            get { return IsStatusSet; }
        }
    }
}

/*
 * Reports whether a tone sequence is playing by testing one status buffer bit through
 * BitFlagStatusEntry. The default mask 0x0010 is bit 4, and IsToneSequencePlaying mirrors
 * IsStatusSet.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class ToneSequencePlayingStatusBufferFlag : BitFlagStatusEntry, IToneSequencePlayingStatus
    {
        public ToneSequencePlayingStatusBufferFlag(ulong bit = 0x0010)
            : base(bit)
        {
        }

        public bool IsToneSequencePlaying
        {
            get
            {
                return IsStatusSet;
            }
        }
    }
}

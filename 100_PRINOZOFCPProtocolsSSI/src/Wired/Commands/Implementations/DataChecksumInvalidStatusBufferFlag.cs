/*
 * Reports the data checksum as invalid whenever its status bit is set; the bit is 0x20 unless the
 * caller supplies another.
 */
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class DataChecksumInvalidStatusBufferFlag : BitFlagStatusEntry, IDataChecksumInvalidStatus
    {
        public DataChecksumInvalidStatusBufferFlag(ulong bit = 0x20)
            : base(bit)
        {
        }

        public bool IsInvalid => IsStatusSet;
    }
}

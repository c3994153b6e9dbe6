/*
 * Exposes one status bit of the shared flag storage as a read-only auto-execute flag.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class AutoExecuteEnabledBufferFlag : BitFlagStatusEntry, IAutoExecuteEnabledStatus
    {
        /// <summary>
        /// 1 &lt;&lt; 10 is 1024, i.e. 0x400, the same bit the auto-execute toggle passes to this
        /// base.
        /// </summary>
        public AutoExecuteEnabledBufferFlag(ulong bit = 1 << 10) : base(bit)
        {
        }

        public virtual bool IsAutoExecuteEnabled => IsStatusSet;
    }
}

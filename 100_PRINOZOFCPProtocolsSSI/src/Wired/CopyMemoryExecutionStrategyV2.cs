/*
 * Performs a device memory copy with a single slave command and no separate memory write. The
 * command byte, nine zero bytes and the copy structure are sent together, and a response is
 * expected.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    public class CopyMemoryExecutionStrategyV2 : ICopyMemoryExecutionStrategy
    {
        public const byte CopyMemoryCommandCode = 0x0D;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;
        
        private readonly byte _copyMemoryCommandCode;

        public CopyMemoryExecutionStrategyV2(byte copyMemoryCommandCode = CopyMemoryCommandCode)
        {
            _copyMemoryCommandCode = copyMemoryCommandCode;
        }

        public virtual void ExecuteMemoryCopy(byte[] copyMemoryStructure)
        {
            if (copyMemoryStructure == null)
            {
                throw new ArgumentNullException(nameof(copyMemoryStructure), "Value cannot be null");
            }

            // Frame length is 10 plus the structure length. For example, an 11-byte structure from
            // the V2 formatter gives a 21-byte frame starting with 0x0D and nine zeros.
            _connection.ExecuteSlaveCommand(new[] { _copyMemoryCommandCode }.Concat(
                Enumerable.Repeat((byte)0, 9)).Concat(copyMemoryStructure).ToArray(), expectResponse: true);
        }
    }
}

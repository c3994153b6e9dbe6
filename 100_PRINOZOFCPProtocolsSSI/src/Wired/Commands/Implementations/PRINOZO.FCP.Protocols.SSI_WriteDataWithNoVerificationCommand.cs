/*
 * Satisfies the write-and-verify interface by passing writes straight to the injected write
 * command, with no read-back. The blocking Write runs WriteAsync through AwaitSynchronously, and
 * the overhead estimate is taken from the same write command.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class WriteDataWithNoVerificationCommand : IWriteAndVerifyDataCommand, ICanEstimateCommandExecutionOverhead
    {
        [NeedsDependency]
        private readonly IWriteDataCommand _writeCommand;

        public void Write(byte[] buffer, MemoryIdentifier memoryBank, int targetWordOffset)
        {
            WriteAsync(buffer, memoryBank, targetWordOffset).AwaitSynchronously();
        }

        public Task WriteAsync(byte[] buffer, MemoryIdentifier memoryBank, int targetWordOffset)
        {
            return _writeCommand.WriteAsync(buffer, memoryBank, targetWordOffset);
        }

        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            // The write command must also implement ICanEstimateCommandExecutionOverhead, or this
            // cast throws InvalidCastException.
            return ((ICanEstimateCommandExecutionOverhead) _writeCommand).GetEstimatedCommandExecutionOverhead(targetMemory, addressRanges);
        }
    }
}

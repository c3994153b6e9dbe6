/*
 * Asks the device for its receiver identification type with command 0x2A and argument 0x4, reads
 * one response byte, and maps 1 to ResistiveID, 2 to DigitalID, and 0 or any other value to
 * Unknown.
 */
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    public class GetReceiverTypeCommand : IGetReceiverTypeCommand
    {
        public static readonly byte ExecReceiverCommand = 0x2A;

        [NeedsDependency]
        private readonly PRINOZO.FCP.Protocols.Commands.ICanProcessSlaveCommand _processor = null;

        public ReceiverIDType GetReceiverType()
        {
            var response = this._processor.ProcessSlaveCommand(new byte[] { GetReceiverTypeCommand.ExecReceiverCommand, 0x4 }, 1);

            // The response is indexed without a length check, so a null or empty response throws
            // instead of yielding Unknown.
            switch (response[0])
            {
                case 0x00:
                    return ReceiverIDType.Unknown;
                case 0x01:
                    return ReceiverIDType.ResistiveID;
                case 0x02:
                    return ReceiverIDType.DigitalID;
                default:
                    return ReceiverIDType.Unknown;
            }
        }
    }
}

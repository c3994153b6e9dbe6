/*
 * Sets the scan interval, the scan window, and passive or active scanning in one GAP request. The
 * arguments are packed into a fixed five-byte payload, and the two-byte result code in the reply
 * decides success.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gap
{
    public class SetScanParametersCommand : CommandWithImmediateResponse
    {
        public SetScanParametersCommand(double scanInterval, double scanWindow, bool usePassiveScanning)
            : base(CommandClassId.GenericAccessProfile, (byte)GapCommand.SetScanParameters, true, new ScanParameterArguments { Interval = scanInterval, ScanWindow = scanWindow, Passive = usePassiveScanning })
        {
        }

        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response, out bool requestSucceeded, out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            resultPayloadIfAny = default;
            // The code is assembled low byte first, so the bytes 0x81 0x01 give 0x0181.
            var responseCode = response.Payload[0] + (response.Payload[1] << 8);
            requestSucceeded = responseCode == 0;
            return responseCode;
        }

        private class ScanParameterArguments : IWriteToBuffer, IHasDataLength
        {
            public double Interval { get; set; }
            public double ScanWindow { get; set; }
            public bool Passive { get; set; }

            public int DataLength => 5;

            void IWriteToBuffer.WriteToBuffer(in Span<byte> buffer) => WriteToBuffer(in buffer);

            public void WriteToBuffer(in Span<byte> buffer)
            {
                // Multiplying by 1.6 is the same as dividing by 0.625, with halves rounded away
                // from zero. For example, 100 becomes 160, written as 0xA0 0x00 on a little-endian
                // machine. Only the low two bytes are kept, so results above 65535 wrap.
                BitConverter.GetBytes((int)Math.Round(Interval * 1.6, MidpointRounding.AwayFromZero)).AsSpan(0, 2).CopyTo(buffer);
                var remainingBuffer = buffer.Slice(2);
                BitConverter.GetBytes((int)Math.Round(ScanWindow * 1.6, MidpointRounding.AwayFromZero)).AsSpan(0, 2).CopyTo(remainingBuffer);
                remainingBuffer = remainingBuffer.Slice(2);
                // Passive scanning is written as 0 and active scanning as 1.
                remainingBuffer[0] = (byte)(Passive ? 0x00 : 0x01);
            }
        }
    }
}

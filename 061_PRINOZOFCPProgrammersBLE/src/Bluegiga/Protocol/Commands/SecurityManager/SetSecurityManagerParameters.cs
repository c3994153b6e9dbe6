using System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Enums;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.SecurityManager
{
    /// <summary>
    ///     Command to set the parameters to apply whenever a security request is initiated, to control whether to allow
    ///     secure connections with no man-in-the-middle (e.g. just works) or allow/disallow those connections to create bond
    ///     keys
    /// </summary>
    internal class SetSecurityManagerParameters : CommandWithImmediateResponse
    {
        /// <summary>
        ///     CTor
        /// </summary>
        /// <param name="enableManInTheMiddleProtection"></param>
        /// <param name="ioCapabilities"></param>
        /// <param name="keySizeInBytes"></param>
        public SetSecurityManagerParameters(bool enableManInTheMiddleProtection,
            IoCapabilities ioCapabilities,
            int keySizeInBytes = 16) : base(CommandClassId.SecurityManager, 0x03,
            true,
            new ByteRequestPayload(
                new[]
                {
                    (byte) (enableManInTheMiddleProtection
                        ? 0x01
                        : 0x00), //sets whether we require man-in-the-middle protection for secure connections
                    (byte) keySizeInBytes,
                    // ReSharper disable once PossibleInvalidCastExceptionInEnumHasFlag
                    (byte) ioCapabilities //sets the I/O capabilities we describe when being secured
                }
            ))
        {
        }

        /// <inheritdoc />
        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response,
            out bool requestSucceeded,
            out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            // The reply is not inspected, so this command never reports failure.
            resultPayloadIfAny = default;
            requestSucceeded = true;
            return 0;
        }

        /// <summary>
        ///     Defines the arguments for the Scan_Parameter_Command.
        /// </summary>
        private class ScanParameterArguments : IWriteToBuffer
        {
            /// <inheritdoc />
            public int DataLength => 2 + 2 + 1;

            /// <summary>
            ///     Get or set the scan interval in 0.625ms
            /// </summary>
            public double Interval { get; set; }

            /// <summary>
            ///     Get or set the scan window in 0.625ms
            /// </summary>
            public double ScanWindow { get; set; }

            /// <summary>
            ///     Get or set whether to scan passively rather than actively (e.g. attempt to actively detect characteristics etc)
            /// </summary>
            public bool Passive { get; set; }

            /// <inheritdoc />
            public void WriteToBuffer(in Span<byte> buffer)
            {
                // Only the low 2 bytes of the rounded value are written, so results above 65535
                // are truncated. Rounding is away from zero, so a product of 2.5 is written as 3.
                BitConverter.GetBytes((int) Math.Round(Interval * ScanParameterConstants.ScanConnectParamsTimeMsConversionFactorDivisor,
                        MidpointRounding.AwayFromZero))
                    .AsSpan(0, 2)
                    .CopyTo(buffer);

                // The window starts at offset 2, right after the 2-byte interval.
                var remainder = buffer[2..];
                BitConverter.GetBytes((int) Math.Round(ScanWindow *
                                                       ScanParameterConstants.ScanConnectParamsTimeMsConversionFactorDivisor,
                        MidpointRounding.AwayFromZero))
                    .AsSpan(0, 2)
                    .CopyTo(remainder);
                remainder = remainder[2..];

                // The last byte is 0 for passive scanning and 1 for active, the inverse of the
                // Passive flag.
                remainder[0] = (byte) (Passive ? 0x00 : 0x01);
            }
        }
    }
}

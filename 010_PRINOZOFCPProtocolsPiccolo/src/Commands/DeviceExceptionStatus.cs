/*
 * Carries an exception code read from the device together with four byte sequences of arguments,
 * and renders them all as one line of text.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public class DeviceExceptionStatus
    {
        public int ExceptionCode { get; }
        public IReadOnlyList<byte> ExceptionArgument1 { get; }
        public IReadOnlyList<byte> ExceptionArgument2 { get; }
        public IReadOnlyList<byte> ExceptionArgument3 { get; }
        public IReadOnlyList<byte> ExceptionArgument4 { get; }

        public DeviceExceptionStatus(int exceptionCode, IReadOnlyList<byte> argument1, IReadOnlyList<byte> argument2, IReadOnlyList<byte> argument3, IReadOnlyList<byte> argument4)
        {
            ExceptionCode = exceptionCode;
            ExceptionArgument1 = argument1;
            ExceptionArgument2 = argument2;
            ExceptionArgument3 = argument3;
            ExceptionArgument4 = argument4;
        }

        public override string ToString()
        {
            // Invariant formatting keeps the code's digits independent of the current culture;
            // each argument is written as hex bytes separated by single spaces.
            return FormattableString.Invariant($"Code: {ExceptionCode} Argument1:{ExceptionArgument1.ToHexString(" ")} Argument2: {ExceptionArgument2.ToHexString(" ")} Argument3: {ExceptionArgument3.ToHexString(" ")} Argument4: {ExceptionArgument4.ToHexString(" ")}");
        }
    }
}

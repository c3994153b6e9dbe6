using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Emergency Management Service V1
    /// <para>Command group 11, command index 3 (service 2, function (command) 24, sub function (subcommand) 3)</para>
    /// </summary>
    /// <remarks>Command 2 / 24 / 3</remarks>
    internal partial class EmGetControlFlagsV1Response : IEmGetControlFlagsV1Response
    {
        #region Fields

        /// <summary>
        /// Raw encoded response from accessory that the response was decoded from.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialize an instance of <see cref="EmGetControlFlagsV1Response" />.
        /// </summary>
        /// <param name="rawBytes">Raw encoded response from accessory</param>
        /// <param name="remainingBytes">Remaining bytes in buffer after decoding response.</param>
        public EmGetControlFlagsV1Response(
            ArraySegment<byte> rawBytes,
            out ArraySegment<byte> remainingBytes)
        {
            // Decoding happens first because the stored raw span depends on where the remainder
            // begins.
            var decoded = FromBytes(rawBytes, out remainingBytes);

            // Record decoded bytes
            _rawBytes = (remainingBytes.Count > 0)
                ? new ArraySegment<byte>( rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset )
                : rawBytes;

            // Pass arguments up the stack.
            Inhibit = decoded.Inhibit;
            // The decoded Length is not copied, so the Length property keeps its default of zero.
            Force = decoded.Force;

            // Validate decoded values
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Inhibit, nameof(Inhibit), (byte)0, (byte)255);
            // A byte always lies in 0 to 255, so these checks cannot fail for the current types.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Force, nameof(Force), (byte)0, (byte)255);
        }

        #endregion
    }
}

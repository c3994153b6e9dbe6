/*
 * Factory contract pairing a parameterless ExpectedPayloadSize int with a builder that takes an
 * int context index and returns a non-generic command.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetContextV1 instead.")]
    public interface IReadContextCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        int ExpectedPayloadSize();
        IPiccoloCommand CreateCommand(int contextIndex);
    }
}

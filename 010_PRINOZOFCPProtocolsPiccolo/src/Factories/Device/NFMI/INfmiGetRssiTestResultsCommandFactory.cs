/*
 * Declares how to get a Piccolo command that takes no input and whose response is a tuple of two
 * ints.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetRssiTestResultsV1 instead.")]
    public interface INfmiGetRssiTestResultsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The tuple names its elements currentRssi and minimumRssi, so callers read them by name
        /// and not by position.
        /// </summary>
        IPiccoloCommand<(int currentRssi, int minimumRssi)> CreateCommand();
    }
}

/*
 * Declares how to get a Piccolo command that takes no input and whose response is typed as
 * AudioQualityTestResults. It carries the command code and capability bit contracts.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI
{
    /// <summary>
    /// Referencing this interface produces a compiler warning that names the replacement.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetAudioQualityTestResultsV1 instead.")]
    public interface INfmiGetAudioQualityTestResultsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<AudioQualityTestResults> CreateCommand();
    }
}

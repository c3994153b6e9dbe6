/*
 * Declares how to get a Piccolo command built from a direction flag, an int message code and a
 * payload. Its response is typed as INullResponse.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.InjectMessageV1 instead.")]
    public interface IRadioFrequencyInjectMessageCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The payload is taken as IReadOnlyList&lt;byte&gt;, so an array or a list both fit. The
        /// contract checks neither its length nor the range of the message code.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(bool isFromRadio, int messageCode, IReadOnlyList<byte> messagePayload);
    }
}

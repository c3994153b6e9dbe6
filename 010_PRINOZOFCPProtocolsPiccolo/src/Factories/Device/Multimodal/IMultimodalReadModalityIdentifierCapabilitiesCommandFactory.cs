/*
 * Declares how to get a Piccolo command that takes no input and whose response is a set of integer
 * modality identifiers.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetModalityIdentifierCapabilitiesV1 instead.")]
    public interface IMultimodalReadModalityIdentifierCapabilitiesCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The result is an ISet&lt;int&gt;, so each identifier can appear at most once.
        /// </summary>
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}

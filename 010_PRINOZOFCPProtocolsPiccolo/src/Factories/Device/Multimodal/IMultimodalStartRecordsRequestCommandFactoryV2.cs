/*
 * Declares how to get a Piccolo command that requests records of one modality with optional start
 * and count. Its response is typed as int instead of a null response.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.StartRecordsRequestV2 instead.")]
    public interface IMultimodalStartRecordsRequestCommandFactoryV2 : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The count is a ushort, which caps one request at 65535 records. Both optional arguments
        /// accept null, and the implementation decides how null is handled.
        /// </summary>
        IPiccoloCommand<int> CreateCommand(OperableModalityIdentifiers modalityIdentifier,
            bool continuousResponses, uint? startingSequenceNumber, ushort? numberOfRecordsToRead);
    }
}

/*
 * Declares how to get a Piccolo command that requests records of one modality. A flag chooses
 * continuous responses, and two nullable arguments give an optional start and an optional count.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.StartRecordsRequestV1 instead.")]
    public interface IMultimodalStartRecordsRequestCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// numberOfRecordsToRead is a ushort, so at most 65535 records can be asked for in one
        /// command. Either optional argument may be null, and the implementation decides what null
        /// means.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(OperableModalityIdentifiers modalityIdentifier,
            bool continuousResponses, uint? startingSequenceNumber, ushort? numberOfRecordsToRead);
    }
}

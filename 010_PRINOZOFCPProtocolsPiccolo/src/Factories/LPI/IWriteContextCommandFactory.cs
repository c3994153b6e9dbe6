using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    /// <summary>
    /// Defines a factory for creating <see cref="Commands.WriteContextCommand"/>s.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetContextV1 instead.")]
    public interface IWriteContextCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Determines the expected payload size of WriteContextCommand.
        /// </summary>
        /// <param name="dataSize">Size of data in bytes that will write to hearing instrument</param>
        /// <returns>Payload size inside messages</returns>
        int ExpectedPayloadSize(int dataSize);

        /// <summary>
        /// Creates a write context command to use to send raw bytes to a hearing instrument context by context index.
        /// </summary>
        /// <param name="contextIndex">The zero based context index of the context we will be writing to.</param>
        /// <param name="data">The data to directly write to a specific context index on the hearing instrument</param>
        /// <returns>A <see cref="WriteContextCommand"/> that can be transmitted to the hearing aid for direct context writing.</returns>
        /// <remarks>
        /// This method and its behavior only apply when writing to an InformationPayload (eg. 0th) context. DataPayload contexts (ie. 1..N) are 
        /// addressed by a their series of contained parameter ids, unlike contexts in Information space.
        /// 
        /// This method can be used to write to a Information space context by Context Index (not Context Id).  Since we may write to variable length contexts
        /// the <paramref name="data"/> parameter indicates how many bytes need to be transmitted to the hearing instrument. The pointers into those byte arrays
        /// are managed internally, assuming proper alignment of all input types. If the number of bytes contained in all the <paramref name="data"/> is not 64-bit 
        /// aligned then padding is added to adjust, that NOTE: however, the aligndment does not pad the last name entry!!
        /// </remarks>
        IPiccoloCommand<INullResponse> CreateCommand(int contextIndex, byte[] data);
    }
}

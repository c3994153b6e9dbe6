using System.Collections.Generic;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.Protocols.Piccolo
{
  /// <summary>
  /// Decodes packed bitstream payloads into requests and typed parameter values. Each input must be
  /// byte-aligned: the get and check decoder needs full-byte termination, and the get response must
  /// have no trailing bytes. Definitions must be passed in the same order the response used, since
  /// values are matched to definitions by position. Bytes that cannot be decoded produce an
  /// exception rather than a partial list. The set decoder resolves element definitions and context
  /// definitions through the two supplied lookup functions, so both must be able to answer for
  /// every key and id in the stream.
  /// </summary>
  public interface ILpiBitstreamDecoder
  {
    /// <summary>
    /// Given a packed representation of a list of element IDs, extract the list as
    /// a collection or return an exception.  Requires that the bytes be full-byte
    /// terminated
    /// </summary>
    /// <param name="bytes">The packed bytes sent over the wire or file</param>
    /// <returns>A list of ProtocolContextRequests or an exception if the bytes were not decodable.</returns>
    IReadOnlyList<ProtocolContextRequest> DecodeGetOrCheckRequestsFromBitstream(IReadOnlyList<byte> bytes);

    /// <summary>
    /// Given the definition list used in the original request, return a typed 
    /// collection of tuples of (key, value) pairs of the response parameters.
    /// </summary>
    /// <param name="definitions">The definitions in the same order as was used in the
    /// response packet</param>
    /// <param name="bytes">The byte-aligned response payload.  There must not be any trailing bytes.</param>
    /// <param name="codec">Interface to decode values</param>
    /// <returns>A list of ElementKeys with typed values.</returns>
    IReadOnlyList<System.Tuple<ElementKey, object>> DecodeGetResponseFromBitstream(IReadOnlyList<IElementDefinition> definitions, IReadOnlyList<byte> bytes, ILogicalParameterCodec codec);

    /// <summary>
    /// Convert a list of bytes containing the serialized presentation of a list of
    /// IElementKey-Parameter values into a list of pairs (key, parameter).
    /// </summary>
    /// <param name="bytes">The packed bytes sent over the wire or file</param>
    /// <param name="codec">Interface to convert numerical representations of values to their logical meaning</param>
    /// <param name="getElementDefinition">Get an element definition.</param>
    /// <returns>An IReadOnlyList of (ElementKey, object) tuples.</returns>
    IReadOnlyList<System.Tuple<ElementKey, object>> DecodeSetRequestFromBitstream(IReadOnlyList<byte> bytes, ILogicalParameterCodec codec, System.Func<ElementKey, IElementDefinition> getElementDefinition, System.Func<ushort, Common.Parameters.LogicalModel.Entity.ILogicalParameterContext> getLpiContextDefinition);
  }
}

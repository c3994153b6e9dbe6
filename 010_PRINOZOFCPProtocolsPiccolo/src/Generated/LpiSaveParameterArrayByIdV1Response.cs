using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region sub-response interfaces

    /// <summary>
    /// ReturnCode decides which To method applies: default, error or success. All three reinterpret
    /// the same bytes.
    /// </summary>
    public interface ILpiSaveParameterArrayByIdV1BaseResponse
    {
        /// <summary> The return code. 
        /// </summary>
        byte ReturnCode { get; }
        /// <summary> The number of elements in the returned array.
        /// </summary>
        ushort ElementsRead { get; }
        /// <summary> The number of bits of precision.
        /// </summary>
        byte BitWidth { get; }
        /// <summary>
        /// The response payload, apart from the ReturnCode, ElementsRead and BitWidth fields.
        /// </summary>
        IReadOnlyList<byte> ResponseBytes { get; }

        /// <summary>
        /// Default layout, carrying an Error flag and a Signed flag beside the values.
        /// </summary>
        ILpiSaveParameterArrayByIdV1DefaultResponse ToDefaultResponse();
        ILpiSaveParameterArrayByIdV1ErrorResponse ToErrorResponse();
        ILpiSaveParameterArrayByIdV1SuccessResponse ToSuccessResponse();

        IReadOnlyList<byte> GetBytes();
    }

    /// <summary> The default response.
    /// </summary>
    public interface ILpiSaveParameterArrayByIdV1DefaultResponse
    {
        /// <summary>
        /// When this is set, Values should not be treated as valid parameter data.
        /// </summary>
        bool Error { get; }
        /// <summary>
        /// Together with BitWidth, this tells how to turn each element of Values into a number.
        /// </summary>
        bool Signed { get; }
        /// <summary> The number of elements in the returned array.
        /// </summary>
        ushort ElementsRead { get; }
        /// <summary> The number of bits of precision.
        /// </summary>
        byte BitWidth { get; }
        /// <summary> The array of parameter data.
        /// </summary>
        IReadOnlyList<byte> Values { get; }

        IReadOnlyList<byte> GetBytes();
    }

    /// <summary> The error response.
    /// </summary>
    public interface ILpiSaveParameterArrayByIdV1ErrorResponse
    {
        /// <summary> The LPI error code. 
        /// </summary>
        LpiErrorCodes ErrorCode { get; }
        /// <summary> The number of elements read.
        /// </summary>
        ushort ElementsRead { get; }
        /// <summary> The number of bits of precision.
        /// </summary>
        byte BitWidth { get; }

        IReadOnlyList<byte> GetBytes();
    }

    /// <summary> The success response.
    /// </summary>
    public interface ILpiSaveParameterArrayByIdV1SuccessResponse
    {
        /// <summary>
        /// Signed and BitWidth tell how to unpack each element from Values.
        /// </summary>
        bool Signed { get; }
        /// <summary>
        /// Signed, so it can be negative; it goes with the element data when the values are
        /// converted.
        /// </summary>
        sbyte FloatConversion { get; }
        /// <summary> The number of elements in the returned array.
        /// </summary>
        ushort ElementsRead { get; }
        /// <summary> The number of bits of precision.
        /// </summary>
        byte BitWidth { get; }
        /// <summary> The array of parameter data.
        /// </summary>
        IReadOnlyList<byte> Values { get; }

        IReadOnlyList<byte> GetBytes();
    }

    #endregion
}

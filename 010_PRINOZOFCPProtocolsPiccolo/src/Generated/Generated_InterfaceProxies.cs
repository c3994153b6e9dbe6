/*
 * Declares the contracts through which callers reach Piccolo protocol operations. It covers
 * parameter writes by id for the LPI group, an ILpiSubService that exposes one command object per
 * LPI operation, and MM record, status and control-flag commands with their response, notification
 * and modality record shapes. Most command interfaces pair an async method that runs the operation
 * with a CreateCommand-style method that returns an IPiccoloCommand. That lets a caller either
 * await the result directly or take the command object and dispatch it elsewhere. Every command
 * interface declared here extends IIsSupportedCommand. Try variants carry an LpiErrorCodes result
 * where the plain variant carries INullResponse or nothing.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Writes a run of array elements of one parameter, addressed by contextId and parameterId and
    /// starting at elementIndex. Each typed family (byte, int, uint, double, bool, DateTimeOffset,
    /// string) appears three times: a Create...Command returning
    /// IPiccoloCommand&lt;INullResponse&gt;, a CreateTry...Command returning
    /// IPiccoloCommand&lt;LpiErrorCodes&gt;, and a Set...Async returning Task&lt;INullResponse&gt;.
    /// There is no awaitable Try method here, so a caller that needs the error code must build the
    /// Try command and dispatch it.
    /// </summary>
    public interface ILpiSetParameterArrayByIdV1Command : PRINOZO.FCP.Protocols.Piccolo.Generated.IIsSupportedCommand
    {
        /// <summary>
        /// Raw form, where the caller states every encoding choice explicitly and passes the
        /// element data already as bytes. The typed helpers below take no numberOfElements,
        /// padWithZeros, isSigned or floatConversion argument, so the caller does not choose those
        /// values for them.
        /// </summary>
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.UInt16 numberOfElements, System.Boolean padWithZeros, System.Boolean isSigned, System.Int32 floatConversion, System.Int32 bitsPerElement, System.Collections.Generic.IReadOnlyList<System.Byte> elementValues);

        /// <summary>
        /// Takes exactly the same arguments as CreateCommand above and differs only in its result
        /// type. It returns LpiErrorCodes instead of INullResponse, so the outcome code comes back
        /// as the command's result.
        /// </summary>
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTryCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.UInt16 numberOfElements, System.Boolean padWithZeros, System.Boolean isSigned, System.Int32 floatConversion, System.Int32 bitsPerElement, System.Collections.Generic.IReadOnlyList<System.Byte> elementValues);

        /// <summary>
        /// Byte and bool element lists take no bitsPerElement argument, unlike the int, uint and
        /// double forms. For those three, the caller picks the element width alongside the values.
        /// </summary>
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateWriteParametersByIdAsByteArrayCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Collections.Generic.IReadOnlyList<System.Byte> elementValues);

        /// <summary>
        /// bitsPerElement is a plain Int32 with no range expressed in the signature, and the
        /// element values are full Int32s regardless of the width requested.
        /// </summary>
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateWriteParametersByIdAsIntArrayCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Int32 bitsPerElement, System.Collections.Generic.IReadOnlyList<System.Int32> elementValues);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateWriteParametersByIdAsUIntArrayCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Int32 bitsPerElement, System.Collections.Generic.IReadOnlyList<System.UInt32> elementValues);

        /// <summary>
        /// fractionalBitsPerElement and bitsPerElement are both Int32 and sit next to each other,
        /// so passing them in the wrong order still compiles. Check the order at every call site
        /// when changing this signature.
        /// </summary>
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateWriteParametersByIdAsDoubleArrayCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Int32 fractionalBitsPerElement, System.Int32 bitsPerElement, System.Collections.Generic.IReadOnlyList<System.Double> elementValues);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateWriteParametersByIdAsBoolArrayCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Collections.Generic.IReadOnlyList<System.Boolean> elementValues);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateWriteParametersByIdAsDateTimeOffsetArrayCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Collections.Generic.IReadOnlyList<System.DateTimeOffset> elementValues);

        /// <summary>
        /// The string form takes no elementIndex and names its value parameterValue. A caller
        /// therefore cannot choose a starting element for string writes, unlike every other form in
        /// this interface.
        /// </summary>
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateWriteParametersByIdAsStringCommand(System.UInt16 contextId, System.UInt16 parameterId, System.String parameterValue);

        /// <summary>
        /// Try counterparts of the typed builders above, with the same parameters for each type.
        /// They differ only in returning IPiccoloCommand&lt;LpiErrorCodes&gt;, which makes the
        /// outcome code the command's result.
        /// </summary>
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTryWriteParametersByIdAsByteArrayCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Collections.Generic.IReadOnlyList<System.Byte> elementValues);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTryWriteParametersByIdAsIntArrayCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Int32 bitsPerElement, System.Collections.Generic.IReadOnlyList<System.Int32> elementValues);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTryWriteParametersByIdAsUIntArrayCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Int32 bitsPerElement, System.Collections.Generic.IReadOnlyList<System.UInt32> elementValues);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTryWriteParametersByIdAsDoubleArrayCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Int32 fractionalBitsPerElement, System.Int32 bitsPerElement, System.Collections.Generic.IReadOnlyList<System.Double> elementValues);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTryWriteParametersByIdAsBoolArrayCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Collections.Generic.IReadOnlyList<System.Boolean> elementValues);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTryWriteParametersByIdAsDateTimeOffsetArrayCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Collections.Generic.IReadOnlyList<System.DateTimeOffset> elementValues);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTryWriteParametersByIdAsStringCommand(System.UInt16 contextId, System.UInt16 parameterId, System.String parameterValue);

        /// <summary>
        /// Awaitable counterparts, named SetParametersById... rather than WriteParametersById...,
        /// which matters when searching for a type's methods. Each takes the same arguments as the
        /// matching Create...Command and returns Task&lt;INullResponse&gt;, so awaiting it yields
        /// the null-response object rather than an error code.
        /// </summary>
        System.Threading.Tasks.Task<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> SetParametersByIdAsByteArrayAsync(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Collections.Generic.IReadOnlyList<System.Byte> elementValues);

        System.Threading.Tasks.Task<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> SetParametersByIdAsIntArrayAsync(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Int32 bitsPerElement, System.Collections.Generic.IReadOnlyList<System.Int32> elementValues);

        System.Threading.Tasks.Task<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> SetParametersByIdAsUIntArrayAsync(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Int32 bitsPerElement, System.Collections.Generic.IReadOnlyList<System.UInt32> elementValues);

        System.Threading.Tasks.Task<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> SetParametersByIdAsDoubleArrayAsync(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Int32 fractionalBitsPerElement, System.Int32 bitsPerElement, System.Collections.Generic.IReadOnlyList<System.Double> elementValues);

        System.Threading.Tasks.Task<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> SetParametersByIdAsBoolArrayAsync(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Collections.Generic.IReadOnlyList<System.Boolean> elementValues);

        System.Threading.Tasks.Task<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> SetParametersByIdAsDateTimeOffsetArrayAsync(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 elementIndex, System.Collections.Generic.IReadOnlyList<System.DateTimeOffset> elementValues);

        /// <summary>
        /// As with its builder, the string write takes no elementIndex.
        /// </summary>
        System.Threading.Tasks.Task<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> SetParametersByIdAsStringAsync(System.UInt16 contextId, System.UInt16 parameterId, System.String parameterValue);
    }

    /// <summary>
    /// Single-value writes of one parameter by contextId and parameterId, with no element index.
    /// Unlike the array interface, it offers awaitable Try methods. Set...Async returns a bare
    /// Task, while TrySet...Async returns Task&lt;LpiErrorCodes&gt;. The command builders exist
    /// under current CreateSet/CreateTrySet names and under obsolete CreateWrite/CreateTryWrite
    /// names.
    /// </summary>
    public interface ILpiSetParameterByIdV1Command : PRINOZO.FCP.Protocols.Piccolo.Generated.IIsSupportedCommand
    {
        /// <summary>
        /// Raw form, with isSigned and floatConversion explicit and the value already as bytes;
        /// none of the typed methods below takes either flag. It returns a bare Task, while the
        /// matching CreateCommand builder yields IPiccoloCommand&lt;INullResponse&gt;.
        /// </summary>
        System.Threading.Tasks.Task SetParameterByIdAsync(System.UInt16 contextId, System.UInt16 parameterId, System.Boolean isSigned, System.Int32 floatConversion, System.Collections.Generic.IReadOnlyList<System.Byte> parameterValue);

        System.Threading.Tasks.Task SetParameterByIdAsByteAsync(System.UInt16 contextId, System.UInt16 parameterId, System.Byte parameterValue);

        System.Threading.Tasks.Task SetParameterByIdAsIntAsync(System.UInt16 contextId, System.UInt16 parameterId, System.Int32 parameterValue);

        System.Threading.Tasks.Task SetParameterByIdAsUIntAsync(System.UInt16 contextId, System.UInt16 parameterId, System.UInt32 parameterValue);

        /// <summary>
        /// The fractional bit count here is a UInt16 named numberOfFractionalBits. The array
        /// interface uses an Int32 fractionalBitsPerElement instead, so a value taken from the
        /// array form needs an explicit cast to UInt16 before it can be passed here.
        /// </summary>
        System.Threading.Tasks.Task SetParameterByIdAsDoubleAsync(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 numberOfFractionalBits, System.Double parameterValue);

        System.Threading.Tasks.Task SetParameterByIdAsBoolAsync(System.UInt16 contextId, System.UInt16 parameterId, System.Boolean parameterValue);

        System.Threading.Tasks.Task SetParameterByIdAsDateTimeOffsetAsync(System.UInt16 contextId, System.UInt16 parameterId, System.DateTimeOffset parameterValue);

        /// <summary>
        /// Same arguments as SetParameterByIdAsync, but the task result is the LpiErrorCodes
        /// outcome rather than no value at all. Each typed TrySet...Async below mirrors its
        /// Set...Async counterpart in the same way.
        /// </summary>
        System.Threading.Tasks.Task<LpiErrorCodes> TrySetParameterByIdAsync(System.UInt16 contextId, System.UInt16 parameterId, System.Boolean isSigned, System.Int32 floatConversion, System.Collections.Generic.IReadOnlyList<System.Byte> parameterValue);

        System.Threading.Tasks.Task<LpiErrorCodes> TrySetParameterByIdAsByteAsync(System.UInt16 contextId, System.UInt16 parameterId, System.Byte parameterValue);

        System.Threading.Tasks.Task<LpiErrorCodes> TrySetParameterByIdAsIntAsync(System.UInt16 contextId, System.UInt16 parameterId, System.Int32 parameterValue);

        System.Threading.Tasks.Task<LpiErrorCodes> TrySetParameterByIdAsUIntAsync(System.UInt16 contextId, System.UInt16 parameterId, System.UInt32 parameterValue);

        System.Threading.Tasks.Task<LpiErrorCodes> TrySetParameterByIdAsDoubleAsync(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 numberOfFractionalBits, System.Double parameterValue);

        System.Threading.Tasks.Task<LpiErrorCodes> TrySetParameterByIdAsBoolAsync(System.UInt16 contextId, System.UInt16 parameterId, System.Boolean parameterValue);

        System.Threading.Tasks.Task<LpiErrorCodes> TrySetParameterByIdAsDateTimeOffsetAsync(System.UInt16 contextId, System.UInt16 parameterId, System.DateTimeOffset parameterValue);

        /// <summary>
        /// Builder for the raw write with the same five arguments as SetParameterByIdAsync.
        /// CreateTryCommand below differs only in its LpiErrorCodes result type.
        /// </summary>
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateCommand(System.UInt16 contextId, System.UInt16 parameterId, System.Boolean isSigned, System.Int32 floatConversion, System.Collections.Generic.IReadOnlyList<System.Byte> parameterValue);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTryCommand(System.UInt16 contextId, System.UInt16 parameterId, System.Boolean isSigned, System.Int32 floatConversion, System.Collections.Generic.IReadOnlyList<System.Byte> parameterValue);

        /// <summary>
        /// Each CreateWrite... and CreateTryWrite... method is marked obsolete, and its attribute
        /// message names the replacement. The replacement has the same parameters and the same
        /// result type, so switching a caller over is a rename. Callers that still use these names
        /// get an obsolete warning at compile time, not an error.
        /// </summary>
        [System.Obsolete("This method is obsolete. Use CreateSetParameterByIdAsByteCommand instead")]
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateWriteParameterByIdAsByteCommand(System.UInt16 contextId, System.UInt16 parameterId, System.Byte parameterValue);

        [System.Obsolete("This method is obsolete. Use CreateSetParameterByIdAsIntCommand instead")]
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateWriteParameterByIdAsIntCommand(System.UInt16 contextId, System.UInt16 parameterId, System.Int32 parameterValue);

        [System.Obsolete("This method is obsolete. Use CreateSetParameterByIdAsUIntCommand instead")]
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateWriteParameterByIdAsUIntCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt32 parameterValue);

        [System.Obsolete("This method is obsolete. Use CreateSetParameterByIdAsDoubleCommand instead")]
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateWriteParameterByIdAsDoubleCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 numberOfFractionalBits, System.Double parameterValue);

        [System.Obsolete("This method is obsolete. Use CreateSetParameterByIdAsBoolCommand instead")]
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateWriteParameterByIdAsBoolCommand(System.UInt16 contextId, System.UInt16 parameterId, System.Boolean parameterValue);

        [System.Obsolete("This method is obsolete. Use CreateSetParameterByIdAsDateTimeOffsetCommand instead")]
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateWriteParameterByIdAsDateTimeOffsetCommand(System.UInt16 contextId, System.UInt16 parameterId, System.DateTimeOffset parameterValue);

        [System.Obsolete("This method is obsolete. Use CreateTrySetParameterByIdAsByteCommand instead")]
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTryWriteParameterByIdAsByteCommand(System.UInt16 contextId, System.UInt16 parameterId, System.Byte parameterValue);

        [System.Obsolete("This method is obsolete. Use CreateTrySetParameterByIdAsIntCommand instead")]
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTryWriteParameterByIdAsIntCommand(System.UInt16 contextId, System.UInt16 parameterId, System.Int32 parameterValue);

        [System.Obsolete("This method is obsolete. Use CreateTrySetParameterByIdAsUIntCommand instead")]
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTryWriteParameterByIdAsUIntCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt32 parameterValue);

        [System.Obsolete("This method is obsolete. Use CreateTrySetParameterByIdAsDoubleCommand instead")]
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTryWriteParameterByIdAsDoubleCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 numberOfFractionalBits, System.Double parameterValue);

        [System.Obsolete("This method is obsolete. Use CreateTrySetParameterByIdAsBoolCommand instead")]
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTryWriteParameterByIdAsBoolCommand(System.UInt16 contextId, System.UInt16 parameterId, System.Boolean parameterValue);

        [System.Obsolete("This method is obsolete. Use CreateTrySetParameterByIdAsDateTimeOffsetCommand instead")]
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTryWriteParameterByIdAsDateTimeOffsetCommand(System.UInt16 contextId, System.UInt16 parameterId, System.DateTimeOffset parameterValue);

        /// <summary>
        /// Current builders for typed single-value writes, each returning
        /// IPiccoloCommand&lt;INullResponse&gt;. Note that the corresponding
        /// SetParameterByIdAs...Async methods return a bare Task, so the two paths expose different
        /// result shapes.
        /// </summary>
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateSetParameterByIdAsByteCommand(System.UInt16 contextId, System.UInt16 parameterId, System.Byte parameterValue);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateSetParameterByIdAsIntCommand(System.UInt16 contextId, System.UInt16 parameterId, System.Int32 parameterValue);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateSetParameterByIdAsUIntCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt32 parameterValue);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateSetParameterByIdAsDoubleCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 numberOfFractionalBits, System.Double parameterValue);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateSetParameterByIdAsBoolCommand(System.UInt16 contextId, System.UInt16 parameterId, System.Boolean parameterValue);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateSetParameterByIdAsDateTimeOffsetCommand(System.UInt16 contextId, System.UInt16 parameterId, System.DateTimeOffset parameterValue);

        /// <summary>
        /// Try builders with the same parameters as the CreateSet... methods above, returning
        /// IPiccoloCommand&lt;LpiErrorCodes&gt;. They are the replacements named by the obsolete
        /// CreateTryWrite... attributes.
        /// </summary>
        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTrySetParameterByIdAsByteCommand(System.UInt16 contextId, System.UInt16 parameterId, System.Byte parameterValue);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTrySetParameterByIdAsIntCommand(System.UInt16 contextId, System.UInt16 parameterId, System.Int32 parameterValue);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTrySetParameterByIdAsUIntCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt32 parameterValue);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTrySetParameterByIdAsDoubleCommand(System.UInt16 contextId, System.UInt16 parameterId, System.UInt16 numberOfFractionalBits, System.Double parameterValue);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTrySetParameterByIdAsBoolCommand(System.UInt16 contextId, System.UInt16 parameterId, System.Boolean parameterValue);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.LpiErrorCodes> CreateTrySetParameterByIdAsDateTimeOffsetCommand(System.UInt16 contextId, System.UInt16 parameterId, System.DateTimeOffset parameterValue);
    }

    /// <summary>
    /// Writes a batch in one call: a list of context requests, one byte array of data and an
    /// IContextPropertyProvider go in together. The async method returns a bare Task, and the
    /// builder with identical arguments returns IPiccoloCommand&lt;INullResponse&gt;. contexts is
    /// typed IList and data is a mutable Byte[], and nothing here states whether they are copied.
    /// Avoid changing either while a command built from them is still in use.
    /// </summary>
    public interface ILpiSetParametersV1Command : PRINOZO.FCP.Protocols.Piccolo.Generated.IIsSupportedCommand
    {
        System.Threading.Tasks.Task SetParametersAsync(System.Collections.Generic.IList<PRINOZO.FCP.Protocols.Piccolo.ProtocolContextRequest> contexts, System.Byte[] data, PRINOZO.Common.Parameters.LogicalModel.IContextPropertyProvider contextPropertyProvider);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateCommand(System.Collections.Generic.IList<PRINOZO.FCP.Protocols.Piccolo.ProtocolContextRequest> contexts, System.Byte[] data, PRINOZO.Common.Parameters.LogicalModel.IContextPropertyProvider contextPropertyProvider);
    }

    /// <summary>
    /// Groups the LPI operations as get-only properties, one command object per operation. A caller
    /// reaches an operation through the property, as in
    /// SetParameterByIdV1.SetParameterByIdAsIntAsync(...). Most property names carry the version
    /// suffix of their command type. RefreshContextById, GetParameterArrayById, GetParameterById
    /// and RefreshContexts carry none.
    /// </summary>
    public interface ILpiSubService
    {
        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiCheckParametersV1Command CheckParametersV1 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiGetCompressedParametersV1Command GetCompressedParametersV1 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiGetParametersV1Command GetParametersV1 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiRefreshContextByIdCommand RefreshContextById { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiSetCompressedParametersV1aCommand SetCompressedParametersV1a { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiSetParametersV1Command SetParametersV1 { get; }

        /// <summary>
        /// These two properties hand back ...Commands types rather than ...Command types, which
        /// suits groups of read operations rather than a single one.
        /// </summary>
        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiGetParameterArrayByIdCommands GetParameterArrayById { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiGetParameterByIdCommands GetParameterById { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiSetParameterArrayByIdV1Command SetParameterArrayByIdV1 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiSetParameterByIdV1Command SetParameterByIdV1 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiSetCookieV1Command SetCookieV1 { get; }

        /// <summary>
        /// RefreshContexts is a separate property from RefreshContextsV1 and RefreshContextsV2 and
        /// has its own command type. Nothing in this interface links the three, so choosing among
        /// them is left to the caller.
        /// </summary>
        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiRefreshContextsVirtualCommand RefreshContexts { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiResetCookieV1Command ResetCookieV1 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiCopyGroupsByIdV1Command CopyGroupsByIdV1 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiGetCapabilitiesV1Command GetCapabilitiesV1 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiGetContextV1Command GetContextV1 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiGetContextV2Command GetContextV2 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiGetCookieV1Command GetCookieV1 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiGetDiscoveryInfoV1Command GetDiscoveryInfoV1 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiGetVersionV1Command GetVersionV1 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiRefreshContextsV1Command RefreshContextsV1 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiRefreshContextsV2Command RefreshContextsV2 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiResetParametersV1aCommand ResetParametersV1a { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiRestoreParameterArrayByIdV1Command RestoreParameterArrayByIdV1 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiSaveParameterArrayByIdV1Command SaveParameterArrayByIdV1 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiSetContextV1Command SetContextV1 { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.ILpiSetContextV2Command SetContextV2 { get; }
    }

    /// <summary>
    /// Byte-backed event codes. Because Invalid is 0, a default-initialised value of this enum
    /// reads as Invalid rather than as any real event.
    /// </summary>
    public enum IMUGroupEventCode : byte
    {
        Invalid = 0,
        StatusChanged = 1,
        ControlsChanged = 2,
        SleepMonitoringStatusChanged = 3,
    }

    /// <summary>
    /// Same shape as IMmGetControlFlagsV1Response: Inhibit and Force bytes plus GetBytes. The two
    /// share no base interface, so code that handles both must read the fields from each type
    /// separately.
    /// </summary>
    public interface IMmControlsChangedV1Notification
    {
        System.Byte Inhibit { get; }

        System.Byte Force { get; }

        System.Collections.Generic.IReadOnlyList<System.Byte> GetBytes();
    }

    /// <summary>
    /// Capabilities come back as an ISet of Int32. Duplicates cannot appear in the result, and a
    /// membership test is the natural way to query it.
    /// </summary>
    public interface IMmGetCapabilitiesV1Command : PRINOZO.FCP.Protocols.Piccolo.Generated.IIsSupportedCommand
    {
        System.Threading.Tasks.Task<System.Collections.Generic.ISet<System.Int32>> GetCapabilitiesAsync();

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<System.Collections.Generic.ISet<System.Int32>> CreateCommand();
    }

    /// <summary>
    /// The awaitable method and the builder return the same IMmGetControlFlagsV1Response type.
    /// Whichever path is used, the caller reads Inhibit and Force from that response.
    /// </summary>
    public interface IMmGetControlFlagsV1Command : PRINOZO.FCP.Protocols.Piccolo.Generated.IIsSupportedCommand
    {
        System.Threading.Tasks.Task<PRINOZO.FCP.Protocols.Piccolo.Generated.IMmGetControlFlagsV1Response> GetControlFlagsAsync();

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.IMmGetControlFlagsV1Response> CreateCommand();
    }

    public interface IMmGetControlFlagsV1Response
    {
        System.Byte Inhibit { get; }

        System.Byte Force { get; }

        System.Collections.Generic.IReadOnlyList<System.Byte> GetBytes();
    }

    /// <summary>
    /// forceRead exists only on the async method and defaults to false, while CreateCommand takes
    /// no arguments. A caller that dispatches the built command has no equivalent of that flag.
    /// </summary>
    public interface IMmGetModalityIdentifierCapabilitiesV1Command : PRINOZO.FCP.Protocols.Piccolo.Generated.IIsSupportedCommand
    {
        System.Threading.Tasks.Task<System.Collections.Generic.ISet<System.Int32>> GetModalityIdentifierCapabilitiesAsync(System.Boolean forceRead = false);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<System.Collections.Generic.ISet<System.Int32>> CreateCommand();
    }

    /// <summary>
    /// V1 and V2 take the same OperableModalityIdentifiers argument. They differ only in their
    /// response type: V2 adds a ReturnCode to the sampling type and rate.
    /// </summary>
    public interface IMmGetModalityInformationV1Command : PRINOZO.FCP.Protocols.Piccolo.Generated.IIsSupportedCommand
    {
        System.Threading.Tasks.Task<PRINOZO.FCP.Protocols.Piccolo.Generated.IMmGetModalityInformationV1Response> GetModalityInformationAsync(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.IMmGetModalityInformationV1Response> CreateCommand(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier);
    }

    public interface IMmGetModalityInformationV1Response
    {
        PRINOZO.FCP.Protocols.Piccolo.Generated.SamplingTypes SamplingType { get; }

        System.Double SamplingRate { get; }

        System.Collections.Generic.IReadOnlyList<System.Byte> GetBytes();
    }

    public interface IMmGetModalityInformationV2Command : PRINOZO.FCP.Protocols.Piccolo.Generated.IIsSupportedCommand
    {
        System.Threading.Tasks.Task<PRINOZO.FCP.Protocols.Piccolo.Generated.IMmGetModalityInformationV2Response> GetModalityInformationAsync(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.IMmGetModalityInformationV2Response> CreateCommand(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier);
    }

    /// <summary>
    /// ReturnCode is an MmErrorCodes value that the V1 response lacks. When moving a caller from V1
    /// to V2, make it inspect ReturnCode alongside SamplingType and SamplingRate.
    /// </summary>
    public interface IMmGetModalityInformationV2Response
    {
        PRINOZO.FCP.Protocols.Piccolo.Generated.MmErrorCodes ReturnCode { get; }

        PRINOZO.FCP.Protocols.Piccolo.Generated.SamplingTypes SamplingType { get; }

        System.Double SamplingRate { get; }

        System.Collections.Generic.IReadOnlyList<System.Byte> GetBytes();
    }

    /// <summary>
    /// The awaitable method returns the count as a plain Int32. The Try builder instead takes a
    /// startingSequenceNumber and returns a response in which the count is nullable and paired with
    /// IsSequenceNumberPresentOnDevice. No awaitable method exists for the Try form.
    /// </summary>
    public interface IMmGetNumberOfRecordsAvailableV1Command : PRINOZO.FCP.Protocols.Piccolo.Generated.IIsSupportedCommand
    {
        System.Threading.Tasks.Task<System.Int32> GetNumberOfRecordsAvailableAsync(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<System.Int32> CreateCommand(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.IMmTryGetNumberOfRecordsAvailableV1DefaultResponse> CreateTryReadNumberOfAvailableRecordsFromSequenceNumberCommand(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier, System.UInt32 startingSequenceNumber);
    }

    /// <summary>
    /// V2 returns a structured response instead of an Int32 for the plain read. Its Try builder,
    /// like V1's, takes a startingSequenceNumber and yields a response that also reports
    /// NewestSequenceNumber.
    /// </summary>
    public interface IMmGetNumberOfRecordsAvailableV2Command : PRINOZO.FCP.Protocols.Piccolo.Generated.IIsSupportedCommand
    {
        System.Threading.Tasks.Task<PRINOZO.FCP.Protocols.Piccolo.Generated.IMmGetNumberOfRecordsAvailableV2DefaultResponse> GetNumberOfRecordsAvailableAsync(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.IMmGetNumberOfRecordsAvailableV2DefaultResponse> CreateCommand(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.IMmTryGetNumberOfRecordsAvailableV2DefaultResponse> CreateTryReadNumberOfAvailableRecordsFromSequenceNumberCommand(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier, System.UInt32 startingSequenceNumber);
    }

    /// <summary>
    /// Unlike the other response interfaces with byte fields, this one has no GetBytes.
    /// NumberOfRecordsAvailable is a non-nullable UInt16 here, while the V1 plain read returns an
    /// Int32.
    /// </summary>
    public interface IMmGetNumberOfRecordsAvailableV2DefaultResponse
    {
        System.Boolean ResponseFlagsSequencePresent { get; }

        System.UInt16 NumberOfRecordsAvailable { get; }

        System.UInt32 NewestSequenceNumber { get; }
    }

    /// <summary>
    /// The status read returns a plain Boolean through both the awaitable method and the builder.
    /// </summary>
    public interface IMmGetStatusV1Command : PRINOZO.FCP.Protocols.Piccolo.Generated.IIsSupportedCommand
    {
        System.Threading.Tasks.Task<System.Boolean> GetStatusAsync();

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<System.Boolean> CreateCommand();
    }

    /// <summary>
    /// The async method returns a bare Task, while the builder yields
    /// IPiccoloCommand&lt;INullResponse&gt;.
    /// </summary>
    public interface IMmNoOpV1Command : PRINOZO.FCP.Protocols.Piccolo.Generated.IIsSupportedCommand
    {
        System.Threading.Tasks.Task NoOpAsync();

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateCommand();
    }

    /// <summary>
    /// inhibit and force default to 0, so a call passing only setBitsToOne sends zero for both
    /// bytes. Defaults on an interface method are taken from the interface declaration when a call
    /// goes through an interface reference. Changing them here therefore changes what those callers
    /// pass, whatever defaults an implementation declares.
    /// </summary>
    public interface IMmSetControlFlagsV1Command : PRINOZO.FCP.Protocols.Piccolo.Generated.IIsSupportedCommand
    {
        System.Threading.Tasks.Task SetControlFlagsAsync(System.Boolean setBitsToOne, System.Byte inhibit = (byte)0, System.Byte force = (byte)0);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateCommand(System.Boolean setBitsToOne, System.Byte inhibit = (byte)0, System.Byte force = (byte)0);
    }

    /// <summary>
    /// startingSequenceNumber and numberOfRecordsToRead are nullable, so null is a legal argument
    /// for each. Their meaning when null is not stated here. V1 returns a bare Task from the
    /// awaitable method and INullResponse from the builder.
    /// </summary>
    public interface IMmStartRecordsRequestV1Command : PRINOZO.FCP.Protocols.Piccolo.Generated.IIsSupportedCommand
    {
        System.Threading.Tasks.Task StartRecordsRequestAsync(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier, System.Boolean sendContinuousResponses, System.UInt32? startingSequenceNumber, System.UInt16? numberOfRecordsToRead);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateCommand(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier, System.Boolean sendContinuousResponses, System.UInt32? startingSequenceNumber, System.UInt16? numberOfRecordsToRead);
    }

    public interface IMmStartRecordsRequestV2Command : PRINOZO.FCP.Protocols.Piccolo.Generated.IIsSupportedCommand
    {
        /// <summary>
        /// V2 returns an Int32 result and accepts a CancellationToken that defaults to none. The
        /// token exists only on the awaitable method; the builder takes the other four arguments
        /// unchanged.
        /// </summary>
        System.Threading.Tasks.Task<System.Int32> StartRecordsRequestAsync(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier, System.Boolean sendContinuousResponses, System.UInt32? startingSequenceNumber, System.UInt16? numberOfRecordsToRead, System.Threading.CancellationToken cancellationToken = default (System.Threading.CancellationToken));

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<System.Int32> CreateCommand(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier, System.Boolean sendContinuousResponses, System.UInt32? startingSequenceNumber, System.UInt16? numberOfRecordsToRead);
    }

    /// <summary>
    /// Carries a single Ready flag plus GetBytes for the notification's byte form.
    /// </summary>
    public interface IMmStatusChangedV1Notification
    {
        System.Boolean Ready { get; }

        System.Collections.Generic.IReadOnlyList<System.Byte> GetBytes();
    }

    /// <summary>
    /// V1 stop returns a bare Task from the awaitable method.
    /// </summary>
    public interface IMmStopRecordsRequestV1Command : PRINOZO.FCP.Protocols.Piccolo.Generated.IIsSupportedCommand
    {
        System.Threading.Tasks.Task StopRecordsRequestAsync(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Commands.INullResponse> CreateCommand(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier);
    }

    /// <summary>
    /// V2 stop reports an MmErrorCodes value through both the awaitable method and the builder.
    /// </summary>
    public interface IMmStopRecordsRequestV2Command : PRINOZO.FCP.Protocols.Piccolo.Generated.IIsSupportedCommand
    {
        System.Threading.Tasks.Task<PRINOZO.FCP.Protocols.Piccolo.Generated.MmErrorCodes> StopRecordsRequestAsync(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier);

        PRINOZO.FCP.Protocols.Piccolo.Commands.IPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.MmErrorCodes> CreateCommand(PRINOZO.FCP.Protocols.Piccolo.Generated.OperableModalityIdentifiers modalityIdentifier);
    }

    /// <summary>
    /// NumberOfRecordsAvailable is nullable here, unlike the non-Try V2 response. Callers must
    /// handle a missing value rather than assume a count. IsSequenceNumberPresentOnDevice is
    /// reported separately as a Boolean.
    /// </summary>
    public interface IMmTryGetNumberOfRecordsAvailableV1DefaultResponse
    {
        System.Boolean IsSequenceNumberPresentOnDevice { get; }

        System.UInt16? NumberOfRecordsAvailable { get; }
    }

    /// <summary>
    /// The V2 Try response adds a non-nullable NewestSequenceNumber, so it is present even when
    /// NumberOfRecordsAvailable is null.
    /// </summary>
    public interface IMmTryGetNumberOfRecordsAvailableV2DefaultResponse
    {
        System.Boolean IsSequenceNumberPresentOnDevice { get; }

        System.UInt16? NumberOfRecordsAvailable { get; }

        System.UInt32 NewestSequenceNumber { get; }
    }

    /// <summary>
    /// Record shape for one modality, built on IMmsBaseModalityV1. Frame data is exposed as a raw
    /// byte list, and the ToString(bool includeFrames) overload sits beside object.ToString and
    /// lets the caller choose whether frames appear in the text.
    /// </summary>
    public interface IMmsActiveMemoryLongPeriodModalityV1 : PRINOZO.FCP.Protocols.Piccolo.Generated.IMmsBaseModalityV1
    {
        System.Collections.Generic.IReadOnlyList<System.Byte> FrameBytes { get; }

        System.String ToString(System.Boolean includeFrames);
    }

    /// <summary>
    /// Same raw FrameBytes shape as the long-period form, differing only in type.
    /// </summary>
    public interface IMmsActiveMemoryShortPeriodModalityV1 : PRINOZO.FCP.Protocols.Piccolo.Generated.IMmsBaseModalityV1
    {
        System.Collections.Generic.IReadOnlyList<System.Byte> FrameBytes { get; }

        System.String ToString(System.Boolean includeFrames);
    }

    /// <summary>
    /// Another raw FrameBytes form. It has no typed frame list, so any decoding of its frames
    /// happens outside this interface.
    /// </summary>
    public interface IMmsActiveMemoryUponTriggerModalityV1 : PRINOZO.FCP.Protocols.Piccolo.Generated.IMmsBaseModalityV1
    {
        System.Collections.Generic.IReadOnlyList<System.Byte> FrameBytes { get; }

        System.String ToString(System.Boolean includeFrames);
    }

    /// <summary>
    /// Unlike the raw forms, this modality exposes a typed list of frames. Each frame is an
    /// IMmsActivityClassificationModalityV1Frame rather than bytes.
    /// </summary>
    public interface IMmsActivityClassificationModalityV1 : PRINOZO.FCP.Protocols.Piccolo.Generated.IMmsBaseModalityV1
    {
        System.Collections.Generic.IReadOnlyList<PRINOZO.FCP.Protocols.Piccolo.Generated.IMmsActivityClassificationModalityV1Frame> Frame { get; }

        System.String ToString(System.Boolean includeFrames);
    }

    /// <summary>
    /// Each frame holds one Classification byte, and GetBytes returns the frame's byte form.
    /// </summary>
    public interface IMmsActivityClassificationModalityV1Frame
    {
        System.Byte Classification { get; }

        System.Collections.Generic.IReadOnlyList<System.Byte> GetBytes();
    }

    /// <summary>
    /// Typed frame list, with each entry holding a Steps byte.
    /// </summary>
    public interface IMmsActivityStepsModalityV1 : PRINOZO.FCP.Protocols.Piccolo.Generated.IMmsBaseModalityV1
    {
        System.Collections.Generic.IReadOnlyList<PRINOZO.FCP.Protocols.Piccolo.Generated.IMmsActivityStepsModalityV1Frame> Frame { get; }

        System.String ToString(System.Boolean includeFrames);
    }

    /// <summary>
    /// Each frame holds one Steps byte, and GetBytes returns the frame's byte form.
    /// </summary>
    public interface IMmsActivityStepsModalityV1Frame
    {
        System.Byte Steps { get; }

        System.Collections.Generic.IReadOnlyList<System.Byte> GetBytes();
    }

    /// <summary>
    /// Like the active-memory forms, this modality exposes raw FrameBytes rather than a typed frame
    /// list, along with the includeFrames ToString overload.
    /// </summary>
    public interface IMmsAdaptiveTuningAccumulatedLongPeriodModalityV1 : PRINOZO.FCP.Protocols.Piccolo.Generated.IMmsBaseModalityV1
    {
        System.Collections.Generic.IReadOnlyList<System.Byte> FrameBytes { get; }

        System.String ToString(System.Boolean includeFrames);
    }
}

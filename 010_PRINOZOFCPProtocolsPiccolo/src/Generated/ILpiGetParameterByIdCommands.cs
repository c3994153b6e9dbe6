/*
 * Declares scalar reads of a single parameter addressed by a context id and a parameter id, for
 * byte, bool, int, double and DateTimeOffset. Each type has an awaited plain read, an awaited
 * try-read returning a HasValue flag with a nullable value, and command factories for both. The
 * Read-named factories are marked obsolete and point at Get-named factories with identical
 * signatures, so both sets coexist. Unlike the array interface, this one does not inherit
 * IIsSupportedCommand.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiGetParameterByIdCommands
    {
        /// <summary>
        /// Plain reads return the bare value; the try forms below instead pair a HasValue flag with
        /// a nullable value.
        /// </summary>
        Task<byte> GetParameterByIdAsByteAsync(ushort contextId, ushort parameterId);
        Task<bool> GetParameterByIdAsBoolAsync(ushort contextId, ushort parameterId);
        Task<int> GetParameterByIdAsIntAsync(ushort contextId, ushort parameterId);
        Task<double> GetParameterByIdAsDoubleAsync(ushort contextId, ushort parameterId);
        Task<DateTimeOffset> GetParameterByIdAsDateTimeOffsetAsync(ushort contextId, ushort parameterId);
        /// <summary>
        /// Try-reads return a tuple of a HasValue flag and a nullable Value of the matching type.
        /// </summary>
        Task<(bool HasValue, byte? Value)> TryGetParameterAsByteAsync(ushort contextId, ushort parameterId);
        Task<(bool HasValue, bool? Value)> TryGetParameterAsBoolAsync(ushort contextId, ushort parameterId);
        Task<(bool HasValue, int? Value)> TryGetParameterAsIntAsync(ushort contextId, ushort parameterId);
        Task<(bool HasValue, double? Value)> TryGetParameterAsDoubleAsync(ushort contextId, ushort parameterId);
        Task<(bool HasValue, DateTimeOffset? Value)> TryGetParameterAsDateTimeOffsetAsync(ushort contextId, ushort parameterId);

        /// <summary>
        /// These Read-named factories are obsolete; each attribute message names the Get-named
        /// replacement declared below, which has the same parameters and result type. Callers get
        /// an obsolete warning rather than an error, because the attribute sets no error flag.
        /// Switching to the replacement is therefore a plain rename.
        /// </summary>
        [Obsolete("This method is obsolete. Use CreateGetParameterByIdAsByteCommand instead.")] IPiccoloCommand<byte> CreateReadParameterByIdAsByteCommand(ushort contextId, ushort parameterId);
        [Obsolete("This method is obsolete. Use CreateGetParameterByIdAsBoolCommand instead.")] IPiccoloCommand<bool> CreateReadParameterByIdAsBoolCommand(ushort contextId, ushort parameterId);
        [Obsolete("This method is obsolete. Use CreateGetParameterByIdAsIntCommand instead.")] IPiccoloCommand<int> CreateReadParameterByIdAsIntCommand(ushort contextId, ushort parameterId);
        [Obsolete("This method is obsolete. Use CreateGetParameterByIdAsDoubleCommand instead.")] IPiccoloCommand<double> CreateReadParameterByIdAsDoubleCommand(ushort contextId, ushort parameterId);
        [Obsolete("This method is obsolete. Use CreateGetParameterByIdAsDateTimeOffsetCommand instead.")] IPiccoloCommand<DateTimeOffset> CreateReadParameterByIdAsDateTimeOffsetCommand(ushort contextId, ushort parameterId);
        /// <summary>
        /// These are the current factories for plain reads, each returning an IPiccoloCommand typed
        /// like the matching awaited read.
        /// </summary>
        IPiccoloCommand<byte> CreateGetParameterByIdAsByteCommand(ushort contextId, ushort parameterId);
        IPiccoloCommand<bool> CreateGetParameterByIdAsBoolCommand(ushort contextId, ushort parameterId);
        IPiccoloCommand<int> CreateGetParameterByIdAsIntCommand(ushort contextId, ushort parameterId);
        IPiccoloCommand<double> CreateGetParameterByIdAsDoubleCommand(ushort contextId, ushort parameterId);
        IPiccoloCommand<DateTimeOffset> CreateGetParameterByIdAsDateTimeOffsetCommand(ushort contextId, ushort parameterId);

        /// <summary>
        /// These try-read factories are obsolete, and each message redirects to its CreateTryGet
        /// counterpart below; the signatures match exactly, so switching is a rename.
        /// </summary>
        [Obsolete("This method is obsolete. Use CreateTryGetParameterAsByteCommand instead.")] IPiccoloCommand<(bool HasValue, byte? Value)> CreateTryReadParameterAsByteCommand(ushort contextId, ushort parameterId);
        [Obsolete("This method is obsolete. Use CreateTryGetParameterAsBoolCommand instead.")] IPiccoloCommand<(bool HasValue, bool? Value)> CreateTryReadParameterAsBoolCommand(ushort contextId, ushort parameterId);
        [Obsolete("This method is obsolete. Use CreateTryGetParameterAsIntCommand instead.")] IPiccoloCommand<(bool HasValue, int? Value)> CreateTryReadParameterAsIntCommand(ushort contextId, ushort parameterId);
        [Obsolete("This method is obsolete. Use CreateTryGetParameterAsDoubleCommand instead.")] IPiccoloCommand<(bool HasValue, double? Value)> CreateTryReadParameterAsDoubleCommand(ushort contextId, ushort parameterId);
        [Obsolete("This method is obsolete. Use CreateTryGetParameterAsDateTimeOffsetCommand instead.")] IPiccoloCommand<(bool HasValue, DateTimeOffset? Value)> CreateTryReadParameterAsDateTimeOffsetCommand(ushort contextId, ushort parameterId);
        /// <summary>
        /// These are the current try-read factories, returning commands whose result is the same
        /// HasValue and nullable Value tuple as the awaited try-reads.
        /// </summary>
        IPiccoloCommand<(bool HasValue, byte? Value)> CreateTryGetParameterAsByteCommand(ushort contextId, ushort parameterId);
        IPiccoloCommand<(bool HasValue, bool? Value)> CreateTryGetParameterAsBoolCommand(ushort contextId, ushort parameterId);
        IPiccoloCommand<(bool HasValue, int? Value)> CreateTryGetParameterAsIntCommand(ushort contextId, ushort parameterId);
        IPiccoloCommand<(bool HasValue, double? Value)> CreateTryGetParameterAsDoubleCommand(ushort contextId, ushort parameterId);
        IPiccoloCommand<(bool HasValue, DateTimeOffset? Value)> CreateTryGetParameterAsDateTimeOffsetCommand(ushort contextId, ushort parameterId);
    }
}

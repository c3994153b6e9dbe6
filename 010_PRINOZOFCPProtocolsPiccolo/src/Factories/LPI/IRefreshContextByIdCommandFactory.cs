using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    /// <summary>
    /// Defines a factory for creating <see cref="RefreshContextByIdCommand"/> and <see cref="RefreshAllContextsCommand"/>.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.RefreshContextById instead.")]
    public interface IRefreshContextByIdCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Create command <see cref="RefreshContextByIdCommand"/> for refreshing a specific context by a given id.
        /// </summary>
        IPiccoloCommand CreateRefreshContextByIdCommand(int contextId);

        /// <summary>
        /// Create command <see cref="RefreshAllContextsCommand"/> for refreshing all contexts.
        /// </summary>
        IPiccoloCommand CreateRefreshAllContextsCommand();

        #region Try Methods

        /// <summary>
        /// Create command <see cref="RefreshContextByIdCommand"/> for refreshing a specific context by a given id.
        /// Return a tuple where the first member is a bool with the value True if no exception was found otherwise false,
        /// and the second member is a error code detailing the error if first value is False.
        /// </summary>
         IPiccoloCommand<(bool, LpiErrorCode)> CreateTryRefreshContextByIdCommand(int contextId);

        /// <summary>
        /// Create command <see cref="RefreshAllContextsCommand"/> for refreshing a specific context by a given id.
        /// Return a tuple where the first member is a bool with the value True if no exception was found otherwise false,
        /// and the second member is a error code detailing the error if first value is False.
        /// </summary>
        IPiccoloCommand<(bool, LpiErrorCode)> CreateTryRefreshAllContextsCommand();

        #endregion Try Methods
    }
}

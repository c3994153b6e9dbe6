using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.CopyGroupsByIdV1 instead.")]
    public class CopyGroupsByIdCommand : ICopyGroupsByIdCommand
    {
        /// <summary>
        /// These fields are injected by the component framework; both copy variants use this
        /// factory.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly ICopyGroupsByIdCommandFactory _commandFactory;


        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        public byte CommandCode => this._commandFactory.CommandCode;

        /// <summary>
        /// Sends a command to an aid to copy all groups from one context to another.
        /// </summary>
        /// <param name="sourceContextId">The source context id.</param>
        /// <param name="targetContextId">The target context id.</param>
        /// <returns>
        /// A task with indication of success or failure, as well as an error code.
        /// </returns>
        public async Task<(bool IsSuccessful, LpiErrorCode ErrorCode)> TryCopyAllGroupsByIdAsync(ushort sourceContextId,
            ushort targetContextId)
        {
            // Failure comes back as (false, errorCode) rather than an exception, so callers must
            // inspect the tuple.
            var command = this._commandFactory.CreateCopyAllGroupsByIdCommand(sourceContextId, targetContextId);
            return await this._commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <summary>
        /// Copies only the listed group ids between the two contexts; failure is returned in the
        /// tuple just as for the copy-all variant.
        /// </summary>
        public async Task<(bool IsSuccessful, LpiErrorCode ErrorCode)> TryCopyGroupsByIdAsync(ushort sourceContextId, ushort targetContextId, IReadOnlyCollection<int> groupIdsToCopy)
        {
            // The id collection is forwarded unchecked; whether an empty or duplicate list is
            // allowed is left to the factory and the aid.
            var command = this._commandFactory.CreateCopyGroupsByIdCommand(sourceContextId, targetContextId, groupIdsToCopy);
            return await this._commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}

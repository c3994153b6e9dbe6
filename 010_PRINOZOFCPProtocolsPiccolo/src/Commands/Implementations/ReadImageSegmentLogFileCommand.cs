using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadImageSegmentLogV1 instead.")]
    public class ReadImageSegmentLogFileCommand : IReadImageSegmentLogFileCommand
    {
        /// <summary>
        /// Both dependencies are checked for null in the constructor, so every later call can use
        /// them without further checks.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly IReadImageSegmentLogFileCommandFactory _commandFactory;

        /// <summary>
        /// The command code and capability bit come from the factory, so this wrapper and the
        /// commands it builds always report the same values.
        /// </summary>
        public byte CommandCode => this._commandFactory.CommandCode;
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Instantiates the command.
        /// </summary>
        /// <param name="commandFactory">The command factory</param>
        /// <param name="commandProcessor">The command processor</param>
        public ReadImageSegmentLogFileCommand(IReadImageSegmentLogFileCommandFactory commandFactory, IPiccoloCommandProcessor commandProcessor)
        {
            _commandFactory = commandFactory.ThrowIfNull(nameof(commandFactory));
            _commandProcessor = commandProcessor.ThrowIfNull(nameof(commandProcessor));
        }

        /// <summary>
        /// Returns a list of image segment log file records.
        /// </summary>
        public Task<IReadOnlyCollection<ImageSegmentLogFileRecord>> ReadAllImageSegmentLogFileRecordsAsync()
        {
            // A new command is built for each call rather than reused; the processor's task is
            // returned directly, so errors surface when the caller awaits it.
            var command = this._commandFactory.CreateCommand();
            return this._commandProcessor.ExecuteCommandAsync(command);
        }
    }
}

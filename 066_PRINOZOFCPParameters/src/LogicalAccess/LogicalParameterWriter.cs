using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    /// <summary>
    /// Sends a single write command, built by one injected factory, through the protocol's command
    /// processor.
    /// </summary>
    public class LogicalParameterWriter : ICanWriteLogicalParameters
    {
        #region Fields
        private readonly IWriteLogicalParametersCommandFactory _writeCommandFactory;
        private readonly ICategorizedLogger _logger;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for the <see cref="LogicalParameterWriter"/>.
        /// </summary>
        /// <param name="writeCommandFactory">A factory that can create a command that can write parameter values.</param>
        /// <param name="commandProcessor">The command processor used to execute the write command.</param>
        /// <param name="logger">The logger to use for recording instrument operation information.</param>
        public LogicalParameterWriter(
            IWriteLogicalParametersCommandFactory writeCommandFactory, IPiccoloCommandProcessor commandProcessor,
            Logger logger)
        {
            _writeCommandFactory = writeCommandFactory.ThrowIfNull("writeCommandFactory");
            _commandProcessor = commandProcessor.ThrowIfNull("commandProcessor");
            _logger = logger.ThrowIfNull("logger").BindCategory("LogicalParameterWriter");
        }
        #endregion

        #region LogicalParameterWriter Members
        /// <summary>
        /// Write the element values whose keys are given. The value of all other fields are preserved.
        /// </summary>
        /// <param name="elementsToWrite">The element definition keys to write.</param>
        /// <param name="elementData">The bytes of logical parameter memory that contain the data to write.</param>
        /// <param name="elementBitCounts">The number of bits used to encode each element to be written.</param>
        /// <param name="contextPropertyProvider">A provider for properties that affect how parameter values are encoded.</param>
        public async Task WriteParameterValuesAsync(IReadOnlyCollection<ElementKey> elementsToWrite, Byte[] elementData, IDictionary<ElementKey, Byte> elementBitCounts, IContextPropertyProvider contextPropertyProvider)
        {
            // An empty key set is rejected rather than silently skipped, so no empty write command
            // is ever sent to the device.
            if (!elementsToWrite.Any())
            {
                throw new ArgumentException("At least one element key should be provided.");
            }

            // The factory receives the full key list, the raw memory bytes and the per-element bit
            // counts; fields not named in elementsToWrite keep their values, as the summary
            // states.
            var writeParametersCommand = _writeCommandFactory.CreateCommand(elementsToWrite.AsReadOnlyList(), elementData, elementBitCounts, contextPropertyProvider);
            // The message is built in a lambda so the type name is only formatted when debug
            // logging is enabled.
            _logger.Debug(() => $"Using '{_writeCommandFactory.GetType().Name}' to write provided elements.");
            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context, because this is library code awaited from arbitrary threads.
            await _commandProcessor.ExecuteCommandAsync(writeParametersCommand).ConfigureAwait(false);
        }
        #endregion
    }
}

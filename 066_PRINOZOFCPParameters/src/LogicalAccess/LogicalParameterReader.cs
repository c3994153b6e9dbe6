using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.Parameters.LogicalCommands.Strategies;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    /// <summary>
    /// Represents a class capable of reading logical parameters.
    /// </summary>
    public class LogicalParameterReader : ICanReadLogicalParameters
    {
        /// <summary>
        /// The logger is bound to this type's category in the constructor, so its entries are
        /// grouped under this reader.
        /// </summary>
        private readonly ICategorizedLogger _logger;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly IReadCommandSelectionStrategy _selectionStrategy;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalParameterReader"/> class.
        /// </summary>
        /// <param name="selectionStrategy">The strategy to select a read command with.</param>
        /// <param name="commandProcessor">The command processor to parse and send commands with.</param>
        /// <param name="logger">The logger.</param>
        public LogicalParameterReader(IReadCommandSelectionStrategy selectionStrategy, IPiccoloCommandProcessor commandProcessor, Logger logger)
        {
            _commandProcessor = commandProcessor.ThrowIfNull(nameof(commandProcessor));
            _selectionStrategy = selectionStrategy.ThrowIfNull(nameof(selectionStrategy));
            _logger = logger.ThrowIfNull(nameof(logger)).BindCategory(typeof(LogicalParameterReader));
        }

        /// <summary>
        /// Reads the element values asynchronous.
        /// </summary>
        /// <param name="elementKeys">The element keys.</param>
        /// <param name="propertyProvider">The element provider.</param>
        /// <exception cref="System.ArgumentException">At least one element key should be provided.</exception>
        public async Task<System.Tuple<IReadOnlyCollection<ElementKey>, byte[]>> ReadElementValuesAsync(IReadOnlyCollection<ElementKey> elementKeys,
                                                                                                            IContextPropertyProvider propertyProvider)
        {
            // An empty request is rejected before any command is chosen, so no command is ever
            // sent for zero elements.
            if (!elementKeys.Any())
            {
                throw new System.ArgumentException("At least one element key should be provided.");
            }

            // Duplicates are removed, and the keys are sorted by their natural ordering, so the
            // same set of keys always yields the same command input whatever order the caller
            // used.
            var orderedElementKeys = elementKeys.Distinct().ToArray();
            System.Array.Sort(orderedElementKeys);

            // 'context' argument isn't used.
            IContextProperties? context = null;

            // context is always null here, so command selection depends only on the keys.
            var readCommandFactory = _selectionStrategy.GetCompatibleReadCommand(orderedElementKeys, context);
            var readCommand = readCommandFactory.CreateCommand(orderedElementKeys, context);

            _logger.Debug(() => $"Selected '{readCommandFactory.GetType().Name}' to read {elementKeys.Count} elements.");
            var rawIm = await _commandProcessor.ExecuteCommandAsync(readCommand.Value).ConfigureAwait(false);

            // The key list comes from the command, not from the input, because the returned bytes
            // are laid out by the command's own key order.
            return System.Tuple.Create(readCommand.Key, rawIm);
        }

        /// <summary>
        /// Groups element keys by their respective context index.
        /// </summary>
        /// <param name="elementKeys">The element keys.</param>
        /// <param name="contextCount">The context count.</param>
        public static IDictionary<ushort, IList<ElementKey>> GroupElementKeysByContext(IReadOnlyCollection<ElementKey> elementKeys, int contextCount)
        {
            // Keys are grouped by context; a list keeps its keys in input order, and duplicates
            // are kept.
            var contexts = new Dictionary<ushort, IList<ElementKey>>(contextCount);

            foreach (var elementKey in elementKeys)
            {
                if (!contexts.ContainsKey(elementKey.ContextIndex))
                {
                    // Each list is sized for the full input count, so with many contexts more
                    // capacity is reserved than any one list needs.
                    contexts.Add(elementKey.ContextIndex, new List<ElementKey>(elementKeys.Count));
                }

                contexts[elementKey.ContextIndex].Add(elementKey);
            }

            return contexts;
        }
    }
}

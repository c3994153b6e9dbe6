/*
 * Builds a logical parameter reader for a protocol by choosing one read command factory from the
 * protocol's components. Whether the compressed or the non-compressed variant is chosen depends on
 * a flag fixed at construction. Static properties expose a lazily created shared instance for each
 * mode, and the public constructor can still make further instances. The chosen factory is wrapped
 * in a smallest-transaction selection strategy. That strategy, the protocol's Piccolo command
 * processor and the logger go to a new reader on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.LogicalCommands.Strategies;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    public class LogicalParameterReaderFactory : ILogicalParameterReaderFactory
    {
        #region Static Members
        /// <summary>
        /// Set only by the constructor; it decides which read factories qualify in
        /// CreateLogicalParameterReader, so an instance's mode never changes.
        /// </summary>
        private bool _useCompressedCommand;
        private static LogicalParameterReaderFactory _compressedLogicalParameterReaderFactory;
        private static LogicalParameterReaderFactory _nonCompressedlogicalParameterReaderFactory;

        public static ILogicalParameterReaderFactory NonCompressedVersion
        {
            get
            {
                // LazyInit works on the static field by reference, with the lambda supplying a
                // factory whose compression is off; the compressed property below does the same
                // with its own field.
                return PRINOZO.Common.Extensions.System.ThreadSafe.LazyInit(ref _nonCompressedlogicalParameterReaderFactory, () => new LogicalParameterReaderFactory(false));
            }
        }

        public static ILogicalParameterReaderFactory CompressedVersion
        {
            get
            {
                return PRINOZO.Common.Extensions.System.ThreadSafe.LazyInit(ref _compressedLogicalParameterReaderFactory, () => new LogicalParameterReaderFactory(true));
            }
        }

        public LogicalParameterReaderFactory(bool useCompressedCommand = true)
        {
            _useCompressedCommand = useCompressedCommand;
        }

        #endregion

        public ICanReadLogicalParameters CreateLogicalParameterReader(IProtocol protocol, Logger logger)
        {
            logger.BindCategory();
            var logicalParameterReadCommands = protocol.GetComponentsOfType<IReadLogicalParametersCommandFactory>();
            var selectedReadCommands = new List<IReadLogicalParametersCommandFactory>();

            if (_useCompressedCommand)
            {
                var compressedCommands = logicalParameterReadCommands.Where(x => x.IsCompressedReadCommand).ToList();
                // Both zero matches and several matches throw. For example, a protocol that
                // exposes two compressed read factories fails with "found 2", so exactly one
                // candidate is a precondition.
                if (compressedCommands.Count != 1)
                {
                    throw new InvalidOperationException(String.Format("Expecting exactly one command of type {0} that supports compressed reads but found {1}", typeof(IReadLogicalParametersCommandFactory).Name, compressedCommands.Count));
                }
                selectedReadCommands.Add(compressedCommands.First());
            }
            else
            {
                var nonCompressedCommands = logicalParameterReadCommands.Where(x => !x.IsCompressedReadCommand).ToList();
                if (nonCompressedCommands.Count != 1)
                {
                    throw new InvalidOperationException(String.Format("Expecting exactly one command of type {0} that supports non-compressed reads but found {1}", typeof(IReadLogicalParametersCommandFactory).Name, nonCompressedCommands.Count));
                }
                selectedReadCommands.Add(nonCompressedCommands.First());
            }

            // The strategy receives a one-element list, so it has only the chosen command to pick
            // from; 512 is passed unchanged as its second argument.
            var readCommandSelectionStrategy = new SmallestTransactionReadCommandSelectionStrategy(selectedReadCommands, 512);
            // The command processor is looked up on the protocol on every call rather than stored
            // in the factory.
            return new LogicalParameterReader(
                readCommandSelectionStrategy,
                protocol.GetComponent<IPiccoloCommandProcessor>(), logger);
        }
    }
}

/*
 * Builds a logical parameter writer for a protocol by picking exactly one write command factory
 * among the protocol's components. The compressed or non-compressed variant is taken according to
 * a flag fixed at construction. Static properties expose a lazily created shared instance per
 * mode. The selected factory and the protocol's Piccolo command processor are passed straight to a
 * new writer, with no selection strategy in between.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    public class LogicalParameterWriterFactory : ILogicalParameterWriterFactory
    {
        #region Static Members
        /// <summary>
        /// Assigned only in the constructor and read on each CreateLogicalParameterWriter call to
        /// filter the candidates.
        /// </summary>
        private bool _useCompressedCommand;
        private static LogicalParameterWriterFactory _compressedLogicalParameterWriterFactory;
        private static LogicalParameterWriterFactory _nonCompressedlogicalParameterWriterFactory;

        public static ILogicalParameterWriterFactory NonCompressedVersion
        {
            get
            {
                // LazyInit fills the static field by reference, using the lambda to build a
                // factory with compression off.
                return PRINOZO.Common.Extensions.System.ThreadSafe.LazyInit(ref _nonCompressedlogicalParameterWriterFactory, () => new LogicalParameterWriterFactory(false));
            }
        }

        public static ILogicalParameterWriterFactory CompressedVersion
        {
            get
            {
                return PRINOZO.Common.Extensions.System.ThreadSafe.LazyInit(ref _compressedLogicalParameterWriterFactory, () => new LogicalParameterWriterFactory(true));
            }
        }

        public LogicalParameterWriterFactory(bool useCompressedCommand = true)
        {
            _useCompressedCommand = useCompressedCommand;
        }

        #endregion

        public ICanWriteLogicalParameters CreateLogicalParameterWriter(IProtocol protocol, Logger logger)
        {
            logger.BindCategory();
            var logicalParameterWriteCommands = protocol.GetComponentsOfType<IWriteLogicalParametersCommandFactory>();
            IWriteLogicalParametersCommandFactory supportedWriteCommand;

            if (_useCompressedCommand)
            {
                var compressedCommands = logicalParameterWriteCommands.Where(x => x.IsCompressedWriteCommand).ToList();
                // A count other than one throws, whether nothing matches or, say, two compressed
                // write factories are registered; the message reports the count found.
                if (compressedCommands.Count != 1)
                {
                    throw new InvalidOperationException(String.Format("Expecting exactly one command of type {0} that supports compressed writes but found {1}", typeof(IWriteLogicalParametersCommandFactory).Name, compressedCommands.Count));
                }
                supportedWriteCommand = compressedCommands.First();
            }
            else
            {
                var nonCompressedCommands = logicalParameterWriteCommands.Where(x => !x.IsCompressedWriteCommand).ToList();
                if (nonCompressedCommands.Count != 1)
                {
                    throw new InvalidOperationException(String.Format("Expecting exactly one command of type {0} that supports non-compressed writes but found {1}", typeof(IWriteLogicalParametersCommandFactory).Name, nonCompressedCommands.Count));
                }
                supportedWriteCommand = nonCompressedCommands.First();
            }

            // A new writer is made per call around the single chosen factory, with the command
            // processor looked up on the protocol each time.
            return new LogicalParameterWriter(
                supportedWriteCommand,
                protocol.GetComponent<IPiccoloCommandProcessor>(), logger);
        }
    }
}

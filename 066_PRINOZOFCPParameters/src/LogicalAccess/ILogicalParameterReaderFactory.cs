/*
 * Splits the creation of logical parameter readers and writers into two factories, each taking a
 * protocol and a logger.
 */
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    public interface ILogicalParameterReaderFactory
    {
        ICanReadLogicalParameters CreateLogicalParameterReader(IProtocol protocol, Logger logger);
    }

    public interface ILogicalParameterWriterFactory
    {
        ICanWriteLogicalParameters CreateLogicalParameterWriter(IProtocol protocol, Logger logger);
    }
}

using System.IO;

namespace Telriria.Programmer.Core.TransportLayer.InternalNamedPipes
{
    /// <summary>
    /// One message being read from a pipe: the read buffer and the stream the chunks of the
    /// message collect in.
    /// </summary>
    internal class PipeReadContext
    {
        public byte[] Data;
        public MemoryStream MemoryStream;
    }
}

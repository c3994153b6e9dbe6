/*
 * Provides the command loop and reply framing shared by proxy command handlers. A subclass
 * implements HandleCommand and runs CommandHandlerThreadProc, which repeats HandleCommand until it
 * returns false. Each command body passes through one of the HandleCommandAndSendResponse
 * overloads. These write a zero byte on success, followed by any result bytes, or a 255 marker and
 * a serialized exception on failure.
 */
using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.Logging;
using PRINOZO.Common.NetProxyInterface.Exceptions;
using System;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.NetProxyInterface.Server
{
    public abstract class DotNetProxyCommandHandlerBase
    {
        /// <summary>
        /// A single zero byte, the marker that starts every success reply.
        /// </summary>
        protected static readonly byte[] Success = new byte[1];

        private readonly Stream _commandStream;
        private readonly ICategorizedLogger _logger;

        protected DotNetProxyCommandHandlerBase(Stream commandStream)
        {
            _commandStream = commandStream;
            // The logger category is the runtime type name of the subclass, such as
            // DotNetProxyCommandHandler.
            _logger = ((Logger)Logger.Common()).BindCategory(GetType().Name);
        }

        /// <summary>
        /// The state argument is not read.
        /// </summary>
        protected void CommandHandlerThreadProc(object state)
        {
            while (HandleCommand(_commandStream))
            {
            }
        }

        protected abstract bool HandleCommand(Stream stream);

        /// <summary>
        /// Defaults to false, so command errors are only serialized to the client unless a subclass
        /// sets this in an initializer.
        /// </summary>
        protected bool LogCommandExceptionsBeforeSerializingToClient
        {
            get;
            init;
        }

        protected void HandleCommandAndSendResponse(Stream stream, Action handler)
        {
            stream.ThrowIfNull(nameof(stream));
            handler.ThrowIfNull(nameof(handler));

            // An exception from the handler or from writing the success byte is turned into an
            // error reply.
            try
            {
                handler();
                stream.Write(Success, 0, 1);
            }
            catch (Exception ex)
            {
                if (LogCommandExceptionsBeforeSerializingToClient)
                {
                    _logger.Error("DotNetProxy Command error", ex);
                }

                try
                {
                    // Error frame: byte 255, then the length of the array returned by GetBuffer as
                    // four BitConverter bytes, then that array. A 256-byte array on a
                    // little-endian machine gives FF 00 01 00 00 followed by the 256 bytes.
                    var responseData = new List<byte>(1) { 255 };
                    using (var ms = new MemoryStream())
                    {
                        ExceptionSerializer.SerializeExceptionToStream(ex, ms);
                        ms.Flush();
                        var exBuffer = ms.GetBuffer();
                        responseData.AddRange(BitConverter.GetBytes(exBuffer.Length));
                        responseData.AddRange(exBuffer);
                    }
                    stream.Write(responseData.ToArray(), 0, responseData.Count);
                    stream.Flush();
                }
                catch (Exception serEx)
                {
                    // If the error reply itself cannot be written, the failure is only logged and
                    // the method returns normally.
                    _logger.Error("Exception occurred when trying to send the exception back to the caller. The stream is probably closed", serEx);
                }
            }
        }

        /// <summary>
        /// Uses the same framing as the Action overload, but a success reply is the zero byte
        /// followed by the handler's bytes, written as buffer.Length + 1 bytes. This overload does
        /// not null-check its arguments, so a null handler fails inside the try and comes back as
        /// an error reply.
        /// </summary>
        protected void HandleCommandAndSendResponse(Stream stream, Func<byte[]> handler)
        {
            try
            {
                var buffer = handler();
                stream.Write(Success.Concat(buffer), 0, buffer.Length + 1);
            }
            catch (Exception ex)
            {
                if (LogCommandExceptionsBeforeSerializingToClient)
                {
                    _logger.Error("Command error", ex);
                }

                try
                {
                    var responseData = new List<byte>(1) { 255 };
                    using (var ms = new MemoryStream())
                    {
                        ExceptionSerializer.SerializeExceptionToStream(ex, ms);
                        ms.Flush();
                        var exBuffer = ms.GetBuffer();
                        responseData.AddRange(BitConverter.GetBytes(exBuffer.Length));
                        responseData.AddRange(exBuffer);
                    }
                    stream.Write(responseData.ToArray(), 0, responseData.Count);
                    stream.Flush();
                }
                catch (Exception serEx)
                {
                    _logger.Error("Exception occurred when trying to send the exception back to the caller. The stream is probably closed", serEx);
                }
            }
        }
    }
}

/*
 * Turns an exception into a one-byte type tag followed by fields specific to that type, and back
 * again. On the writing side, the runtime type picks one Marshalled* class, and that class writes
 * the tag and its fields. On the reading side, the tag is read first and then that same class
 * reads the rest. For example, an ArgumentNullException writes its tag, the base details and
 * ParamName, and the reader rebuilds a MarshalledArgumentNullException from them. Any type without
 * its own case travels as a plain Exception.
 */
using System;
using System.IO;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.HiPro;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;
using ProgrammerException = PRINOZO.FCP.Programmers.ProgrammerException;

namespace PRINOZO.Common.NetProxyInterface.Exceptions
{
    public static class ExceptionSerializer
    {
        /// <summary>
        /// Picks the first case that matches the runtime type, so a more specific type must appear
        /// above any base type it derives from.
        /// </summary>
        public static void SerializeExceptionToStream(Exception ex, Stream stream)
        {
            switch (ex)
            {
                case ProgrammerException exception:
                    MarshalledProgrammerException.SerializeToStream(exception, stream);
                    break;
                case SpeedPortProgrammerSDKException exception:
                    MarshalledSpeedPortProgrammerSDKException.SerializeToStream(exception, stream);
                    break;
                case HiProException exception:
                    MarshalledHiProException.SerializeToStream(exception, stream);
                    break;
                case DotNetProxyException exception:
                    MarshalledDotNetProxyException.SerializeToStream(exception, stream);
                    break;
                // ArgumentNullException and ArgumentOutOfRangeException both derive from
                // ArgumentException, so they must stay above its case. Otherwise the
                // ArgumentException case would subsume them, and the parameter details specific to
                // each would not be written.
                case ArgumentNullException exception:
                    MarshalledArgumentNullException.SerializeToStream(exception, stream);
                    break;
                case ArgumentOutOfRangeException exception:
                    MarshalledArgumentOutOfRangeException.SerializeToStream(exception, stream);
                    break;
                case ArgumentException exception:
                    MarshalledArgumentException.SerializeToStream(exception, stream);
                    break;
                case InvalidOperationException exception:
                    MarshalledInvalidOperationException.SerializeToStream(exception, stream);
                    break;
                // Default serialization method
                default:
                    MarshalledException.SerializeToStream(ex, stream);
                    break;
            }
        }

        /// <summary>
        /// Reads exactly one tag byte and hands the rest of the stream to the matching reader. That
        /// reader expects the tag to be consumed already.
        /// </summary>
        public static Exception DeserializeExceptionFromStream(Stream stream, Enum commandId)
        {
            // Local function that captures stream and commandId. It runs only after the null check
            // below, even though it is declared first.
            Exception GetExceptionFromType(KnownExceptionType exType)
            {
                switch (exType)
                {
                    case KnownExceptionType.ProgrammerException: return MarshalledProgrammerException.DeserializeFromStream(stream, commandId);
                    case KnownExceptionType.SpeedPortProgrammerSDKException: return MarshalledSpeedPortProgrammerSDKException.DeserializeFromStream(stream, commandId);
                    case KnownExceptionType.HiProException: return MarshalledHiProException.DeserializeFromStream(stream, commandId);
                    case KnownExceptionType.DotNetProxyException: return MarshalledDotNetProxyException.DeserializeFromStream(stream, commandId);
                    case KnownExceptionType.ArgumentException: return MarshalledArgumentException.DeserializeFromStream(stream, commandId);
                    case KnownExceptionType.ArgumentNullException: return MarshalledArgumentNullException.DeserializeFromStream(stream, commandId);
                    case KnownExceptionType.ArgumentOutOfRangeException: return MarshalledArgumentOutOfRangeException.DeserializeFromStream(stream, commandId);
                    case KnownExceptionType.InvalidOperationException: return MarshalledInvalidOperationException.DeserializeFromStream(stream, commandId);
                    case KnownExceptionType.Exception: return MarshalledException.DeserializeFromStream(stream, commandId);
                    // A tag with no matching case stops here, and nothing more is read from the
                    // stream.
                    default: throw new ArgumentOutOfRangeException(nameof(exType), "Unknown exception type");
                }
            }

            stream.ThrowIfNull(nameof(stream));
            // The byte read here must be the tag that SerializeExceptionToStream wrote with
            // WriteByte.
            return GetExceptionFromType((KnownExceptionType)stream.ReadByte());
        }

    }
}

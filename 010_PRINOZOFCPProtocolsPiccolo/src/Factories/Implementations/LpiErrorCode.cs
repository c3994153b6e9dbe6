/*
 * Interprets LPI error codes: the decoder pulls a code out of a command-response status byte, and
 * the extension method sorts codes into not-found and everything else.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
    public static class LpiErrorCodeExtensions
    {
        /// <summary>
        /// These two codes mean that the context or parameter ID was not recognised; every other
        /// code, including NoError, returns false.
        /// </summary>
        public static bool IsLpiNotFoundError(this LpiErrorCode errorCode)
        {
            switch (errorCode)
            {
                case LpiErrorCode.ContextNotFound:
                case LpiErrorCode.ParameterNotFound:
                    return true;
            }

            return false;
        }
    }

    public static class LpiErrorCodeDecoder
    {
        public static LpiErrorCode DecodeLpiErrorCodeFromCommandResponse(byte errorCodeByte)
        {
            var commandResponseErrorField = errorCodeByte;

            // Bit 0 tells whether an error code is present, bits 2 to 7 hold the code, and bit 1
            // is ignored. For example, 0x0D has bit 0 set and gives (0x0C >> 2) = 3, while 0x0C
            // has bit 0 clear and gives NoError.
            var hasResponseFrame = (byte) ((commandResponseErrorField & 0x01) == 1 ? 1 : 0);
            if (hasResponseFrame == 1)
            {
                return (LpiErrorCode) (((0xFC & commandResponseErrorField) >> 2));
            }

            return LpiErrorCode.NoError;
        }
    }
}

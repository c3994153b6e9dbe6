namespace Telriria.Programmer.Core.RPC.Model
{
    /// <summary>Conversions between the wire error codes and the public error types.</summary>
    internal static class RPCModelsConversionUtilities
    {
        /// <summary>
        /// The public error type of a wire error code, or null for no error. The wire codes are the
        /// public types shifted by one, behind NoError.
        /// </summary>
        public static BLEErrorType? GetErrorTypeFromErrorCode(BLEErrorCode errorCode)
        {
            return errorCode == BLEErrorCode.NoError ? null : (BLEErrorType)((int)errorCode - 1);
        }

        public static BLEErrorType? ToBLEError(this ErrorMessage error)
        {
            return GetErrorTypeFromErrorCode(error.ErrorCode);
        }
    }
}

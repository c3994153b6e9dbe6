/*
 * Holds the common head of a V1 device exception report: its group, its general code and the raw
 * response bytes. It declares conversions into eleven typed views, one for each exception layout.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetExceptionV1BaseResponse
    {
        ExceptionGroups ExceptionGroup { get; }
        GeneralExceptionCodes ExceptionCode { get; }
        IReadOnlyList<byte> ResponseBytes { get; }

        /// <summary>
        /// Each To method returns a separate view interface. This interface declares no link
        /// between ExceptionGroup and the conversion that applies.
        /// </summary>
        IDevGetExceptionV1BootloaderDoubleExceptionResponse ToBootloaderDoubleExceptionResponse();

        IDevGetExceptionV1CfxDoubleExceptionResponse ToCfxDoubleExceptionResponse();

        IDevGetExceptionV1CfxExceptionResponse ToCfxExceptionResponse();

        IDevGetExceptionV1CfxInterimWatchdogResponse ToCfxInterimWatchdogResponse();

        IDevGetExceptionV1Cm3ExceptionResponse ToCm3ExceptionResponse();

        IDevGetExceptionV1Cm3HardwareWatchdogResponse ToCm3HardwareWatchdogResponse();

        IDevGetExceptionV1DefaultResponse ToDefaultResponse();

        IDevGetExceptionV1GeneralResponse ToGeneralResponse();

        IDevGetExceptionV1QpAssertionResponse ToQpAssertionResponse();

        IDevGetExceptionV1QpErrorResponse ToQpErrorResponse();

        IDevGetExceptionV1QpExceptionResponse ToQpExceptionResponse();

        IReadOnlyList<byte> GetBytes();
    }
}

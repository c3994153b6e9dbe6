/*
 * Holds the common head of a V2 device exception report: its group, its general code and the raw
 * bytes. It declares conversions into twelve typed views, which are V1's eleven plus an NVM write
 * error view.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetExceptionV2BaseResponse
    {
        ExceptionGroups ExceptionGroup { get; }
        GeneralExceptionCodes ExceptionCode { get; }
        IReadOnlyList<byte> ResponseBytes { get; }

        /// <summary>
        /// The To methods return separate view interfaces. No mapping from ExceptionGroup to a view
        /// is declared here.
        /// </summary>
        IDevGetExceptionV2BootloaderDoubleExceptionResponse ToBootloaderDoubleExceptionResponse();

        IDevGetExceptionV2CfxDoubleExceptionResponse ToCfxDoubleExceptionResponse();

        IDevGetExceptionV2CfxExceptionResponse ToCfxExceptionResponse();

        IDevGetExceptionV2CfxInterimWatchdogResponse ToCfxInterimWatchdogResponse();

        IDevGetExceptionV2Cm3ExceptionResponse ToCm3ExceptionResponse();

        IDevGetExceptionV2Cm3HardwareWatchdogResponse ToCm3HardwareWatchdogResponse();

        /// <summary>
        /// This is the only conversion with no V1 counterpart.
        /// </summary>
        IDevGetExceptionV2Cm3NvmWriteErrorResponse ToCm3NvmWriteErrorResponse();

        IDevGetExceptionV2DefaultResponse ToDefaultResponse();

        IDevGetExceptionV2GeneralResponse ToGeneralResponse();

        IDevGetExceptionV2QpAssertionResponse ToQpAssertionResponse();

        IDevGetExceptionV2QpErrorResponse ToQpErrorResponse();

        IDevGetExceptionV2QpExceptionResponse ToQpExceptionResponse();

        IReadOnlyList<byte> GetBytes();
    }
}

/*
 * Gives each record of a ReadExceptionLogV1 reply twelve As...Frame and twelve As...BaseFrame
 * conversions, one pair per record kind, covering the Cfx, Cm3, Qp, bootloader, general and
 * default records. Base-frame interfaces such as CfxExceptionRecordBaseFrame extend this
 * interface, so a record that has already been converted can be converted again.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadExceptionLogV1 A&F applet.
    /// </summary>
    public interface IAfsReadExceptionLogV1BaseFrame : IAfsReadExceptionLogV1Frame
    {
        /// <summary>
        /// These return the per-kind frame interfaces, and the caller chooses which kind to
        /// request; the As...BaseFrame members below return the interfaces that carry the decoded
        /// fields.
        /// </summary>
        IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame AsBootloaderDoubleExceptionRecordFrame();
        IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame AsCfxDoubleExceptionRecordFrame();
        IAfsReadExceptionLogV1CfxExceptionRecordFrame AsCfxExceptionRecordFrame();
        IAfsReadExceptionLogV1CfxInterimWatchdogRecordFrame AsCfxInterimWatchdogRecordFrame();
        IAfsReadExceptionLogV1Cm3ExceptionRecordFrame AsCm3ExceptionRecordFrame();
        IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame AsCm3HardwareWatchdogRecordFrame();
        IAfsReadExceptionLogV1Cm3NvmWriteErrorFrame AsCm3NvmWriteErrorFrame();
        IAfsReadExceptionLogV1DefaultRecordFrame AsDefaultRecordFrame();
        IAfsReadExceptionLogV1GeneralRecordFrame AsGeneralRecordFrame();
        IAfsReadExceptionLogV1QpAssertionRecordFrame AsQpAssertionRecordFrame();
        IAfsReadExceptionLogV1QpErrorRecordFrame AsQpErrorRecordFrame();
        IAfsReadExceptionLogV1QpExceptionRecordFrame AsQpExceptionRecordFrame();
        /// <summary>
        /// The three Cfx and three Cm3 base-frame kinds each declare UpTime, OnTime, MinVoltage,
        /// Voltage and a nullable DateTime. Each kind declares them separately, not through this
        /// interface, so code must read them through the specific kind's view.
        /// </summary>
        IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordBaseFrame AsBootloaderDoubleExceptionRecordBaseFrame();
        IAfsReadExceptionLogV1CfxDoubleExceptionRecordBaseFrame AsCfxDoubleExceptionRecordBaseFrame();
        IAfsReadExceptionLogV1CfxExceptionRecordBaseFrame AsCfxExceptionRecordBaseFrame();
        IAfsReadExceptionLogV1CfxInterimWatchdogRecordBaseFrame AsCfxInterimWatchdogRecordBaseFrame();
        IAfsReadExceptionLogV1Cm3ExceptionRecordBaseFrame AsCm3ExceptionRecordBaseFrame();
        IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordBaseFrame AsCm3HardwareWatchdogRecordBaseFrame();
        IAfsReadExceptionLogV1Cm3NvmWriteErrorBaseFrame AsCm3NvmWriteErrorBaseFrame();
        IAfsReadExceptionLogV1DefaultRecordBaseFrame AsDefaultRecordBaseFrame();
        IAfsReadExceptionLogV1GeneralRecordBaseFrame AsGeneralRecordBaseFrame();
        IAfsReadExceptionLogV1QpAssertionRecordBaseFrame AsQpAssertionRecordBaseFrame();
        IAfsReadExceptionLogV1QpErrorRecordBaseFrame AsQpErrorRecordBaseFrame();
        IAfsReadExceptionLogV1QpExceptionRecordBaseFrame AsQpExceptionRecordBaseFrame();
    }
}

/*
 * An internal grouping of device commands: one no-argument exec command per subsystem code, plus
 * reads of fitting compatibility and the inactive firmware version.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal interface IInternalDeviceSubService
    {
        /// <summary>
        /// Every exec property has the same shape, with no arguments and INullResponse. A property
        /// added to this interface must also be implemented by every class that implements it.
        /// </summary>
        IInternalDevExecAftCmdV1Command InternalExecAftCmdV1 { get; }

        IInternalDevExecAudCmdV1Command InternalExecAudCmdV1 { get; }

        IInternalDevExecDebugCmdV1Command InternalExecDebugCmdV1 { get; }

        IInternalDevExecDfuCmdV1Command InternalExecDfuCmdV1 { get; }

        IInternalDevExecEmCmdV1Command InternalExecEmCmdV1 { get; }        

        IInternalDevExecEnsCmdV1Command InternalExecEnsCmdV1 { get; }        

        IInternalDevExecImuCmdV1Command InternalExecImuCmdV1 { get; }        

        IInternalDevExecMmCmdV1Command InternalExecMmCmdV1 { get; }        

        IInternalDevExecNfmiCmdV1Command InternalExecNfmiCmdV1 { get; }       

        IInternalDevExecRfCmdV1Command InternalExecRfCmdV1 { get; }        

        IInternalDevExecRicCmdV1Command InternalExecRicCmdV1 { get; }        

        IInternalDevExecSrCmdV1Command InternalExecSrCmdV1 { get; }

        IInternalDevExecSysCmdV1Command InternalExecSysCmdV1 { get; }
        
        IInternalDevExecUiCmdV1Command InternalExecUiCmdV1 { get; }        

        /// <summary>
        /// These two are reads, unlike the exec commands above; one returns raw bytes and the other
        /// a FirmwareVersion.
        /// </summary>
        IInternalDevGetFittingCompatibilityV1Command InternalGetFittingCompatibilityV1 { get; }        

        IInternalDevGetInactiveFirmwareVersionV1Command InternalGetInactiveFirmwareVersionV1 { get; }
    }
}

using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Exception codes for the Cm3 core. QpException is 4, and EzairoCm3QpExceptionTypes tells
    /// which kind it is.
    /// </summary>
    public enum EzairoCm3ExceptionCodes
    {
        Undefined = 0,
        HardwareWatchdog = 1,
        Double = 2,
        QpException = 4,
        StackOverflow = 6,
        HardFault = 7,
        MemoryManagement = 8,
        BusFault = 9,
        UsageFault = 10,
        CfxHeartbeat = 17,
        CfxAudio = 18,
        NvmWriteError = 19,
        NvmError = 20,

        // 065: the exception a firmware update reads as an NVM write error
        InvalidStoreAddress = 21,
    }
}

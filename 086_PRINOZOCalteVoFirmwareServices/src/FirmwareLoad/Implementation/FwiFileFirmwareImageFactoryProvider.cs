using System;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Factory;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareLoad.Implementation
{
    /// <summary>
    /// Provides a IFwiFirmwareImageFactory that loads firmware from a .fwi file.  This class is symmetric
    /// with <see cref="FwiFileFirmwareImageFactory"/>. </summary>
    /// <remarks>This API supports the HearingAid Library framework and is not intended to be used
    /// directly from your code.</remarks>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "UnusedMember.Global")]
    internal class FwiFileFirmwareImageFactoryProvider : IFwiFirmwareImageFactoryProvider
    {
        /// <summary>
        /// Builds a new factory on every call; the path and directory service are handed over as
        /// given, with no checks made here.
        /// </summary>
        public IFwiFirmwareImageFactory GetFwiFirmwareImageFactory(String fwiFilePath, IDirectoryService directoryService)
        {
            return new FwiFileFirmwareImageFactory(fwiFilePath, directoryService);
        }
    }
}

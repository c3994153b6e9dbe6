using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels
{
    /// <summary>
    /// This defines a factory that knows how to create a new instance of each device firmware update control parcel data type.
    /// </summary>
    public interface IDeviceFirmwareUpdateControlParcelDataFactory : IHasPackageId, IHasPackageFormatVersion, IHasMaximumParcelDataByteLength
    {
        /// <summary>
        /// Produces the required control parcel that must be written to the device at the start of each application package transfer.
        /// </summary>
        /// <returns>A control parcel used to begin a application package transfer.</returns>
        IDeviceFirmwareUpdateControlParcelData CreateBeginApplicationPackageControlParcelData();

        /// <summary>
        /// Produces a control parcel that indicates a Max Data Parcel length bookmark.
        /// </summary>
        /// <param name="sequenceNumber">A sequence number that identifies the position within an application package at which to set a bookmark.</param>
        /// <param name="bookmarkFrameMaxDataParcelLength">The maximum length of the data parcel payload written after the bookmark byte.</param>
        /// <returns>A control parcel used to record a device image slot progress control frame for the Max Data Parcel Length Bookmark to allow sending non-full data parcels mid-package send.</returns>
        IDeviceFirmwareUpdateControlParcelData CreateMaxDataLengthBookmarkControlParcelData(int sequenceNumber, ParcelDataByteLength bookmarkFrameMaxDataParcelLength);

        /// <summary>
        /// Produces the control parcel that indicates the end of an application transfer.
        /// </summary>
        /// <param name="packageChecksum">Contains the firmware package checksum for the device firmware update.</param>
        /// <returns>The end parcel control for device firmware update.</returns>
        IDeviceFirmwareUpdateControlParcelData CreateEndDeviceFirmwareUpdateControlParcelData(int packageChecksum);

        /// <summary>
        /// Produces a control parcel used to begin an asset memory block transfer.
        /// </summary>
        /// <param name="nonVolatileMemoryBlockLength">The length of the memory block data to transfer.</param>
        /// <param name="targetAddress">The target address of the device's memory map where the memory block is stored.</param>
        /// <param name="targetMemorySpaceId">Identifies the memory space being targeted.</param>
        /// <param name="compressed">True if the data is compressed and compressed data parcels are supported.</param>
        /// <returns>A control parcel that is used to begin writing an asset memory block to a device.</returns>
        IDeviceFirmwareUpdateControlParcelData CreateBeginAssetMemoryBlockControlParcelData(int nonVolatileMemoryBlockLength, uint targetAddress, int targetMemorySpaceId, bool compressed = false);

        /// <summary>
        /// Produces the control parcel used to end a memory transfer to the device.
        /// </summary>
        /// <param name="nonVolatileMemoryBlockChecksum">Used to verify the integrity of the current memory payload after the transfer has been completed.</param>
        /// <returns>A control parcel that is to end a memory transfer to the device.</returns>
        IDeviceFirmwareUpdateControlParcelData CreateEndAssetMemoryBlockControlParcelData(int nonVolatileMemoryBlockChecksum);

        /// <summary>
        /// Produces a control parcel used to begin a script data.
        /// </summary>
        /// <param name="parameterScriptDataLength">The length of the script data to transfer.</param>
        /// <returns>A control parcel that is used to begin writing a script to a device.</returns>
        IDeviceFirmwareUpdateControlParcelData CreateBeginParameterScriptDataControlParcelData(int parameterScriptDataLength);

        /// <summary>
        /// Produces the control parcel used to end a script data transfer to the device.
        /// </summary>
        /// <param name="parameterScriptDataChecksum">Used to verify the integrity of the current script data payload after the transfer has been completed.</param>
        /// <returns>A control parcel that is to end a script transfer to the device.</returns>
        IDeviceFirmwareUpdateControlParcelData CreateEndParameterScriptDataControlParcelData(int parameterScriptDataChecksum);

        /// <summary>
        /// Produces a control parcel used to begin an in-agent copy of a block of memory.
        /// </summary>
        /// <param name="bytesToCopy">The number of bytes to be copied.</param>
        /// <param name="targetAddress">The target memory address of the in-agent NVM data copy operation.</param>
        /// <param name="targetMemorySpaceId">Identifies the memory space being targeted.</param>
        /// <returns>A control parcel that is used to begin writing a script to a device.</returns>
        IDeviceFirmwareUpdateControlParcelData CreateBeginNonvolatileMemoryBlockCopyControlParcelData(int bytesToCopy, uint targetAddress, int targetMemorySpaceId);

        /// <summary>
        /// Produces a control parcel used to end an in-agent copy of a block of memory.
        /// </summary>
        /// <param name="nonVolatileMemoryBlockChecksum">Used to verify the integrity of the current memory payload after the transfer has been completed.</param>
        /// <param name="sourceAddress">The source memory address from which the in-agent NVM data copy was performed.</param>
        /// <returns>A control parcel that is to end a script transfer to the device.</returns>
        IDeviceFirmwareUpdateControlParcelData CreateEndNonvolatileMemoryBlockCopyControlParcelData(int nonVolatileMemoryBlockChecksum, uint sourceAddress);

        /// <summary>
        /// Produces the control parcel that indicates the start of a Script Package transfer.
        /// </summary>
        /// <returns>The control parcel to indicate the start of a Script Package.</returns>
        IDeviceFirmwareUpdateControlParcelData CreateBeginParameterScriptPackageControlParcelData();

        /// <summary>
        /// Produces the control parcel that indicates the end of a Script Package transfer.
        /// </summary>
        /// <param name="parameterScriptPackageChecksum">Contains the parameter script package checksum for the device firmware update.</param>
        /// <returns>The end parcel control for a Script Package transfer.</returns>
        IDeviceFirmwareUpdateControlParcelData CreateEndParameterScriptPackageControlParcelData(int parameterScriptPackageChecksum);
    }
}

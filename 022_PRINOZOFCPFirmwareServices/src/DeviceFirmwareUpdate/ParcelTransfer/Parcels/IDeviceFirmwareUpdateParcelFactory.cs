using System.Collections.Generic;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels
{
    /// <summary>
    /// Contains all implementation-specific knowledge for the serialization of device firmware update parcels in a selected DFU package format.
    /// </summary>
    public interface IDeviceFirmwareUpdateParcelFactory :  IHasPackageId, IHasPackageFormatVersion
    {
        /// <summary>
        /// Creates a parcel
        /// </summary>
        /// <param name="sequenceNumber">The parcel sequence number.</param>
        /// <param name="data">The parcel data.</param>
        /// <returns>A data parcel.</returns>
        IDeviceFirmwareUpdateParcel CreateDataParcel(int sequenceNumber, IReadOnlyList<byte> data);

        /// <summary>
        /// Produces the required control parcel that must be written to the device at the start of each application package transfer.
        /// </summary>
        /// <param name="sequenceNumber">The parcel sequence number.</param>
        /// <returns>A control parcel used to begin an application package transfer.</returns>
        IDeviceFirmwareUpdateParcel CreateBeginApplicationPackageControlParcel(int sequenceNumber);

        /// <summary>
        /// Produces the control parcel that indicates the end of an application transfer.
        /// </summary>
        /// <param name="sequenceNumber">The parcel sequence number.</param>
        /// <param name="packageChecksum">Contains the firmware package checksum for the device firmware update.</param>
        /// <returns>The end parcel control for device firmware update.</returns>
        IDeviceFirmwareUpdateParcel CreateEndApplicationPackageControlParcel(int sequenceNumber, int packageChecksum);

        /// <summary>
        ///  Produces a control parcel that indicates a Max Data Parcel length bookmark.
        /// </summary>
        /// <param name="sequenceNumber">The parcel sequence number.</param>
        /// <param name="bookmarkFrameDataParcelMaxLength">The maximum length of the data parcel payload written after the bookmark byte.</param>
        /// <returns>A control parcel used to record a device image slot progress control frame for the Max Data Parcel Length Bookmark to allow sending non-full data parcels mid-package send.</returns>
        IDeviceFirmwareUpdateParcel CreateMaxParcelDataLengthBookmarkControlParcel(int sequenceNumber, ParcelDataByteLength bookmarkFrameDataParcelMaxLength);

        /// <summary>
        /// Produces a control parcel used to begin an asset memory block transfer.
        /// </summary>
        /// <param name="sequenceNumber">The parcel sequence number.</param>
        /// <param name="dataLength">The length of the memory block data to transfer.</param>
        /// <param name="targetAddress">The target address of the device's memory map where the memory block is stored.</param>
        /// <param name="targetMemorySpaceId">Identifies the memory space being targeted.</param>
        /// <param name="compressed">True if the data is compressed and compressed data parcels are supported.</param>
        /// <returns>A control parcel that is used to begin writing an asset memory block to a device.</returns>
        IDeviceFirmwareUpdateParcel CreateBeginAssetMemoryBlockControlParcel(int sequenceNumber, int dataLength, uint targetAddress, int targetMemorySpaceId, bool compressed = false);

        /// <summary>
        /// Produces the control parcel used to end a memory transfer to the device.
        /// </summary>
        /// <param name="sequenceNumber">The parcel sequence number.</param>
        /// <param name="assetChecksum">Used to verify the integrity of the current memory payload after the transfer has been completed.</param>
        /// <returns>A control parcel that is to end a memory transfer to the device.</returns>
        IDeviceFirmwareUpdateParcel CreateEndAssetMemoryBlockControlParcel(int sequenceNumber, int assetChecksum);

        /// <summary>
        /// Produces a control parcel used to begin an in-agent copy of a block of memory.
        /// </summary>
        /// <param name="sequenceNumber">The parcel sequence number.</param>
        /// <param name="bytesToCopy">The number of bytes to be copied.</param>
        /// <param name="targetAddress">The target memory address of the in-agent NVM data copy operation.</param>
        /// <param name="targetMemorySpaceId">Identifies the memory space being targeted.</param>
        /// <returns>A control parcel that is used to begin a copy operation.</returns>
        IDeviceFirmwareUpdateParcel CreateBeginNonvolatileMemoryBlockCopyControlParcel(int sequenceNumber, int bytesToCopy, uint targetAddress, int targetMemorySpaceId);

        /// <summary>
        /// Produces a control parcel used to end an in-agent copy of a block of memory.
        /// </summary>
        /// <param name="sequenceNumber">The parcel sequence number.</param>
        /// <param name="nonVolatileMemoryBlockChecksum">Used to verify the integrity of the current memory payload after the transfer has been completed.</param>
        /// <param name="sourceAddress">The source memory address from which the in-agent NVM data copy was performed.</param>
        /// <returns>A control parcel that is used to end a copy operation.</returns>
        IDeviceFirmwareUpdateParcel CreateEndNonvolatileMemoryBlockCopyControlParcel(int sequenceNumber, int nonVolatileMemoryBlockChecksum, uint sourceAddress);

        /// <summary>
        /// Produces a control parcel used to begin a copy from a source address to the target address with a byte length of the difference between the old and new firmware image.
        /// </summary>
        /// <param name="sequenceNumber">The parcel sequence number.</param>
        /// <param name="bytesToCopy">The number of bytes to be copied.</param>
        /// <param name="sourceAddress">The source address from which to start copying the data.</param>
        /// <param name="targetAddress">The target start address for the bits to be moved.</param>
        /// <param name="targetMemorySpaceId">Identifies the memory space being targeted.</param>
        /// <returns>A control parcel that is used to begin a difference DFU operation.</returns>
        IDeviceFirmwareUpdateParcel CreateBeginNonvolatileMemoryDifferenceControlParcel(int sequenceNumber, int bytesToCopy, uint sourceAddress, uint targetAddress, int targetMemorySpaceId);

        /// <summary>
        /// Produces a control parcel that is used to indicate the end of a DFU difference
        /// copy from a source to a target.
        /// </summary>
        /// <param name="sequenceNumber">The parcel sequence number.</param>
        /// <param name="nonVolatileMemoryBlockChecksum">Used to verify the integrity of the current memory payload after the transfer has been completed.</param>
        /// <returns>A control parcel that is used to end a DFU difference operation.</returns>
        IDeviceFirmwareUpdateParcel CreateEndNonvolatileMemoryDifferenceControlParcel(int sequenceNumber, int nonVolatileMemoryBlockChecksum);

        /// <summary>
        /// Produces a control parcel used to begin a script data.
        /// </summary>
        /// <param name="sequenceNumber">The parcel sequence number.</param>
        /// <param name="parameterScriptDataLength">The length of the script data to transfer.</param>
        /// <returns>A control parcel that is used to begin writing a script to a device.</returns>
        IDeviceFirmwareUpdateParcel CreateBeginParameterScriptDataControlParcel(int sequenceNumber, int parameterScriptDataLength);

        /// <summary>
        /// Produces the control parcel used to end a script data transfer to the device.
        /// </summary>
        /// <param name="sequenceNumber">The parcel sequence number.</param>
        /// <param name="parameterScriptDataChecksum">Used to verify the integrity of the current script data payload after the transfer has been completed.</param>
        /// <returns>A control parcel that is to end a script data transfer to the device.</returns>
        IDeviceFirmwareUpdateParcel CreateEndParameterScriptDataControlParcel(int sequenceNumber, int parameterScriptDataChecksum);

        /// <summary>
        /// Produces the control parcel that indicates the start of a Script Package transfer.
        /// </summary>
        /// <param name="sequenceNumber">The parcel sequence number.</param>
        /// <returns>The control parcel to indicate the start of a Script Package.</returns>
        IDeviceFirmwareUpdateParcel CreateBeginParameterScriptPackageControlParcel(int sequenceNumber);

        /// <summary>
        /// Produces the control parcel that indicates the end of a Script Package transfer.
        /// </summary>
        /// <param name="sequenceNumber">The parcel sequence number.</param>
        /// <param name="scriptPackageChecksum">Contains the parameter script package checksum for the device firmware update.</param>
        /// <returns>The end parcel control for a Script Package transfer.</returns>
        IDeviceFirmwareUpdateParcel CreateEndParameterScriptPackageControlParcel(int sequenceNumber, int scriptPackageChecksum);
    }
}

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Enumeration definition ids.
    /// </summary>
    public enum DeviceQueryableEnumerationDefinitionId : ushort
    {
        /// <summary>
        /// Accessory streaming source type.
        /// </summary>
        AccessoryStreamingSourceType = 0x0000,

        /// <summary>
        /// Stream Type.
        /// </summary>
        StreamType = 0x0005,

        /// <summary>
        /// UI Control.
        /// </summary>
        UiControlObjectId = 0x0007,

        /// <summary>
        /// Feature id.
        /// </summary>
        FeatureId = 0x000d,

        /// <summary>
        /// Local ui events.
        /// </summary>
        LocalUiEvent = 0x000f,

        /// <summary>
        /// Local UI Object.
        /// </summary>
        LocalUiObjectId = 0x0018,

        /// <summary>
        /// Audio Applet.
        /// </summary>
        AudioApplet = 0x001a,

        /// <summary>
        /// Remote Control Button.
        /// </summary>
        RemoteControlButton = 0x001e,

        /// <summary>
        /// QSpy object id.
        /// </summary>
        QSpyObjectId = 0x002E,

        /// <summary>
        /// QSpy record id.
        /// </summary>
        QSpyRecordId = 0x002F,

        /// <summary>
        /// BLE stream type.
        /// </summary>
        BleStreamType = 0x0031,

        /// <summary>
        /// Queryable enumeration definatitions.
        /// </summary>
        QueryableEnumerationDefinitions = 0x044D,

        /// <summary>
        /// PPS memory target id.
        /// </summary>
        PpsMemoryTargetId = 0x04B0,

        /// <summary>
        /// Reinit target.
        /// </summary>
        ReinitTargetMemory = 0x0514,

        /// <summary>
        /// Reboot boot type.
        /// </summary>
        RebootBootType = 0x051E,

        /// <summary>
        /// Reboot partition.
        /// </summary>
        RebootPartition = 0x051F,

        /// <summary>
        /// Device manufacturing data.
        /// </summary>
        DeviceManufacturingDataId = 0x0528,

        /// <summary>
        /// DFU request.
        /// </summary>
        DfuRequest = 0x057A,

        /// <summary>
        /// DFU control parcel.
        /// </summary>
        DfuControlParcel = 0x057C,
    }
}

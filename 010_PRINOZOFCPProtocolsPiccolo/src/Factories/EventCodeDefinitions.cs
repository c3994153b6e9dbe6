namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    /// <summary>
    /// Generic event codes shared by every service; codes up to 15 are reserved, higher ones are
    /// service specific.
    /// </summary>
    public enum DeviceEventCode : byte
    {
        Invalid = 0,

        StatusChanged = 1,

        // Control flags not, explicitly, notified for each service (they are not reserved space in the protocol).

        ServiceException = 5,
        NonVolatileMemoryError = 6,
        //Rsvd events go up to 15.
        //Service specific event definition space
    }

    /// <summary>
    /// Service ids on the wire; each group event enum below is read in the context of one of these.
    /// </summary>
    public enum DeviceCommandType : byte
    {
        /// <summary> For new events must return correct handler by an extensible method. This should not be used for commands. </summary>
        Unknown = 0x0,

        /// <summary>
        /// Service ids run from 0x10 upward without gaps; keep new ids unique.
        /// </summary>
        System = 0x10,
        Audio = 0x11,
        UserInterface = 0x12,
        RadioFrequency = 0x13,
        NearFieldMagneticInduction = 0x14,
        InertialMeasurementUnit = 0x15,
        Receiver = 0x16,
        Debug = 0x17,
        ///<summary> Reserved for ExistenceTester service and formerly ProductionTest service.</summary>
        EmergencyManagement = 0x18,
        EventNotificationService = 0x19,
        DeviceFirmwareUpgrade = 0x1A,
        /// <summary>Mayflower/Cygnus, with ECS-0014+ only</summary>
        Multimodal = 0x1B,
    }

    /// <summary>
    /// Value 3 is left unused; codes up to 15 are reserved.
    /// </summary>
    public enum SystemEventCode : byte
    {
        Invalid = 0,

        StatusChanged = 1,
        ControlFlagsChanged = 2,

        BatteryStatusChanged = 4,
        WiCrosTransmitterBatteryStatusChanged = 5
        //Rsvd events go up to 15.
        //Service specific event definition space
    }

    /// <summary>
    /// Codes 6 and 7 differ from the usual StatusChanged and ControlFlagsChanged layout of other
    /// groups.
    /// </summary>
    public enum EnsGroupEventCode : byte
    {
        Invalid = 0,

        /// <summary>
        /// Listed out of numeric order; the value, not the order, is what goes on the wire.
        /// </summary>
        Wakeup = 7,

        EventOverflow = 6
    }

    /// <summary>
    /// Volume changes arrive through extended status, not as their own event.
    /// </summary>
    public enum AudioGroupEventCode : byte
    {
        Invalid = 0,

        StatusChanged = 1,
        ControlFlagsChanged = 2
        //Information about volume setting changes will be communicated over extended status
        //Rsvd events go up to 15.
        //Service specific event definition space
    }

    /// <summary>
    /// Gaps at 3, 6, 7 and 10 are unused; 0xb is 11.
    /// </summary>
    public enum UserInterfaceGroupEventCode : byte
    {
        /// <summary> For new events must return correct handler by an extensible method. This should not be used for commands or sub-messages. </summary>
        Invalid = 0,

        StatusChanged = 1,
        ControlFlagsChanged = 2,

        FeatureCompleted = 4,
        IndicatorCompleted = 5,
        LocalUiEvent = 8,
        ControlStateChanged = 9,
        PvaRequestTriggered = 0xb,
        //nRsvd events go up to 15.
        //Service specific event definition space
    }

    /// <summary>
    /// Code 3 is unused in this group.
    /// </summary>
    public enum RfGroupEventCode : byte
    {
        Invalid = 0,

        StatusChanged = 1,
        ControlFlagsChanged = 2,

        AncsPing = 4,
        TestResult = 5
        //nRsvd events go up to 15.
        //Service specific event definition space
    }

    public enum NfmiGroupEventCode : byte
    {
        Invalid = 0,

        StatusChanged = 1,
        ControlFlagsChanged = 2
        //nRsvd events go up to 15.
        //Service specific event definition space
    }

    public enum ImuGroupEventCode : byte
    {
        Invalid = 0,

        StatusChanged = 1,
        ControlFlagsChanged = 2
        //nRsvd events go up to 15.
        //Service specific event definition space
    }

    /// <summary>
    /// Unlike other groups, code 3 is used here.
    /// </summary>
    public enum ReceiverGroupEventCode : byte
    {
        Invalid = 0,

        StatusChanged = 1,
        ControlFlagsChanged = 2,

        SensorModeRequestCompleted = 3
        //nRsvd events go up to 15.
        //Service specific event definition space
    }

    public enum DebugGroupEventCode : byte
    {
        Invalid = 0,

        StatusChanged = 1,
        ControlFlagsChanged = 2
        //nRsvd events go up to 15.
        //Service specific event definition space
    }

    /// <summary>
    /// Partner codes follow their local alert code; 12 is the highest, leaving 13 to 15 reserved.
    /// </summary>
    public enum EmergencyManagementGroupEventCode : byte
    {
        Invalid = 0,

        StatusChanged = 1,
        ControlFlagsChanged = 2,

        FallAlert = 4,
        PartnerFallAlert = 5,
        ManualAlert = 6,
        PartnerManualAlert = 7,
        CancelAlert = 8,
        PartnerCancelAlert = 9,
        WakeupAlert = 10,
        FallPlusAlert = 11,
        PartnerFallPlusAlert = 12
        //nRsvd events go up to 15.
        //Service specific event definition space
    }

    /// <summary>
    /// Code 4 signals a finished update request.
    /// </summary>
    public enum DfuGroupEventCode : byte
    {
        Invalid = 0,

        StatusChanged = 1,
        ControlFlagsChanged = 2,

        RequestCompleted = 4
        //nRsvd events go up to 15.
        //Service specific event definition space
    }

    /// <summary>
    /// PICCOLO_SERVICE_ID_MULTIMODAL (0x1B)
    /// PICCOLO_IHA_GROUP_MULTIMODAL (0x02)
    /// Mayflower/Cygnus, with ECS-0014+ only
    /// </summary>
    public enum MultimodalGroupEventCode : byte
    {
        /// <summary>
        /// Shares the common 1 and 2 codes of the other groups.
        /// </summary>
        Invalid = 0,

        StatusChanged = 1,
        ControlFlagsChanged = 2
        //Rsvd events go up to 15.
        //Service specific event definition space
    }

    /// <summary>
    /// Only ContextChanged is defined; codes 1 to 3 are not used here.
    /// </summary>
    public enum LpiEventCode : byte
    {
        Invalid = 0,

        ContextChanged = 4
    }
}

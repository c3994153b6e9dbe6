namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Piccolo event group identifiers.
    /// </summary>
    public enum PiccoloEventGroupId : byte
    {
        /// <summary>
        /// Device events.
        /// </summary>
        Device = 0,

        /// <summary>
        /// Application File System events.
        /// </summary>
        AFS = 1,

        /// <summary>
        /// Logical Parameter Interface events.
        /// </summary>
        LPI = 2,

        /// <summary>
        /// System events.
        /// </summary>
        System = 4,

        /// <summary>
        /// Audio events.
        /// </summary>
        Audio = 5,

        /// <summary>
        /// User Interface events.
        /// </summary>
        UserInterface = 6,

        /// <summary>
        /// Radio Frequency events.
        /// </summary>
        RF = 7,

        /// <summary>
        /// Near Frequency Magnetic Inductino events.
        /// </summary>
        NFMI = 8,

        /// <summary>
        /// Inertial Measurement Unit (IMU) events.
        /// </summary>
        IMU = 9,

        /// <summary>
        /// Receiver events.
        /// </summary>
        Receiver = 10,

        /// <summary>
        /// Debug events.
        /// </summary>
        Debug = 11,

        /// <summary>
        /// Emergency Management events.
        /// </summary>
        EmergencyManagement = 12,

        /// <summary>
        /// Event Notification Service events.
        /// </summary>
        ENS = 13,

        /// <summary>
        /// Device Firmware Upgrade events.
        /// </summary>
        DFU = 14,

        /// <summary>
        /// Multimodal events.
        /// </summary>
        Multimodal = 15,

        /// <summary>
        /// Smart Reminders events.
        /// </summary>
        SmartReminders = 17,

        /// <summary>
        /// All events in all groups.
        /// </summary>
        AllEventsAllGroups = 0xFF
    }
}

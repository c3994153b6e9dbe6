namespace PRINOZO.VirtualFitting.Features.Accessories
{
    /// <summary>
    /// Members take implicit values starting at 0 in declaration order, so Unknown is the default
    /// value of the type, and inserting or reordering members shifts every later value. Unknown
    /// means the accessory has not connected yet, while None means the device has no slots at all.
    /// </summary>
    public enum BluetoothRemoteAccessory
    {
        /// <summary>
        /// The accessory is not currently known because it has yet to connect.
        /// </summary>
        Unknown,

        /// <summary>
        /// The Bluetooth accessory is a remote control.
        /// </summary>
        RemoteControl,

        /// <summary>
        /// The Bluetooth accessory is a Samsung Remote Control.
        /// </summary>
        GalaxyRemoteControl,

        /// <summary>
        /// The Bluetooth accessory is an iPhone or iPad, or other Apple device.
        /// </summary>
        Ios,

        /// <summary>
        /// The Bluetooth accessory is an Android or Programmer device.
        /// </summary>
        AndroidOrProgrammer,

        /// <summary>
        /// The Bluetooth accessory is a Programmer device.
        /// </summary>
        Programmer,

        /// <summary>
        /// There are no accessories slots available on the device.
        /// </summary>
        None,

        // 065: a remote the fitting data manager leaves out of its list beside None: one not yet known
        Invisible = Unknown,

        // 096 wireless configuration: the remote slots' empty slot (the slot a supported side is made with, None), and
        //  the body-worn microphones they name
        NotSupported = None,
        NuanceMini = 9,
        NuanceBody = 10,
    }
}

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface
{
    /// <summary>
    /// Extension methods for <c cref="UserInterfaceControl">UserInterfaceControl</c> enumeration.
    /// </summary>
    public static class UserInterfaceControlExtensions
    {
        /// <summary>
        /// Check if the user interface control is a volume control.
        /// </summary>
        /// <returns>True if it is a volume control, false if not.</returns>
        public static bool IsVolumeControl(this UserInterfaceControl control)
        {
            // This is the fixed list of controls that count as volume controls; any other value,
            // including one added to the enum later, returns false.
            switch (control)
            {
                case UserInterfaceControl.MicrophoneVolume:
                case UserInterfaceControl.TinnitusVolume:
                case UserInterfaceControl.AccessoryStreamingVolume:
                case UserInterfaceControl.Balance:
                case UserInterfaceControl.GassVolume:
                case UserInterfaceControl.AshaStreamingVolume:
                case UserInterfaceControl.LeaStreamingVolume:
                    return true;
                default:
                    return false;
            }
        }
    }
}

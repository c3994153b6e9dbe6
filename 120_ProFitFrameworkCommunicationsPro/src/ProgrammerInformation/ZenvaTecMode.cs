namespace ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation {
    /// <summary>
    /// The two modes a ZenvaTec programmer can work in.
    /// </summary>
    public enum ZenvaTecMode {
        Local,
        Remote,

        // 105 Toast: the detected devices view's mode
        BluetoothWiFi = 2,
    }
}

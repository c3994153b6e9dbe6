namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
    /// <summary>
    /// One channel of a NOAHlink programmer, talking I2C to the hearing aid on that side.
    /// </summary>
    public interface INoahLinkI2C2Controller : INoahLinkEvents
    {
        string KernelVersion { get; }

        bool LogIn(NoahlinkWiredI2cSide side, bool noahLinkEvents, bool codeReuse, ref int startAddress, ref int entryPointOffset, ref byte logInHandle);

        bool LogOut();

        bool InitializeI2C(int i2CAddress, NoahLinkControllerI2CInterfaceSpeed i2CSpeed, uint i2CMaxSize);

        bool IsDeviceAttached();

        bool PingNoahLink();

        bool Read(int destOffset, int length, byte[] data);

        bool Write(int sourceOffset, int length, byte[] data);

        void EnableBatteryVoltage(bool enable);

        void SetI2CAddress(int deviceAddress);

        void SetOutputVoltage(int milliVolts);
    }
}

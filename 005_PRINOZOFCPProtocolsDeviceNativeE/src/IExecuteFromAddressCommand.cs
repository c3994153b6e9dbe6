namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    /// <summary>
    /// Starts the processing core at a word address.
    /// </summary>
    public interface IExecuteFromAddressCommand
    {
        void ExecuteFromAddress(uint instructionAddress);
    }
}

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    /// <summary>
    /// Sends a sub command under a parent command code.
    /// </summary>
    public interface IExecuteSubCommand
    {
        void ExecuteCommand(byte parentCommandCode, byte subCommandCode, params byte[] slaveCommandBuffer);
        byte[] ProcessCommand(byte parentCommandCode, byte subCommandCode, byte[] slaveCommandBuffer, int resultSizeInBytes);
    }
}

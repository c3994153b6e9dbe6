/*
 * ProcessCommand returns bytes for a requested result size; ExecuteCommand returns nothing.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IExecuteRadioOperationCommand
    {
        byte[] ProcessCommand(int resultSizeInBytes);
        void ExecuteCommand();
    }
}

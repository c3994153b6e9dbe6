/*
 * Sends a slave command made of one zero byte through the injected executor, passing true as its
 * second argument.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    public class NoOperationSlaveCommand : INoOperationSlaveCommand
    {
        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _executor = null;

        public void DoNothing()
        {
            // A new byte[1] is zero-filled, so the single byte sent is 0.
            this._executor.ExecuteSlaveCommand(new byte[1], true);
        }
    }
}

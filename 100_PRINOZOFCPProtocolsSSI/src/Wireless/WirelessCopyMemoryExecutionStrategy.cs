/*
 * Sends a copy-memory request over the injected slave-command connection by placing the single
 * byte 0x0D in front of the caller's structure.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;

namespace PRINOZO.FCP.Protocols.SSI.Wireless
{
    public class WirelessCopyMemoryExecutionStrategy : ICopyMemoryExecutionStrategy
    {
        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;

        public void ExecuteMemoryCopy(byte[] copyMemoryStructure)
        {
            // Checked before the prefix is built, so a null structure raises ArgumentNullException
            // naming the parameter.
            if (copyMemoryStructure == null)
            {
                throw new ArgumentNullException(nameof(copyMemoryStructure), @"Value cannot be null");
            }

            // The connection comes from dependency resolution, not from a constructor, so it must
            // be resolved before this is called.
            _connection.ExecuteSlaveCommand(new byte[] { 0x0D }.Concat(copyMemoryStructure).ToArray(), true);
        }
    }
}

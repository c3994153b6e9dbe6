/*
 * Reads the device's parameter interface version and keeps it in the cache state inherited from
 * PerConnectionCache, so repeat calls can skip the device round trip. The method takes the
 * inherited lock and returns the cached value when there is one and no forced read is asked for.
 * Otherwise it executes a factory-built command and stores the result. Because the lock is held
 * across the read, concurrent callers wait for one read instead of each sending their own.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <summary>
    /// Implementation of IReadDeviceParameterInterfaceVersionCommand.
    /// </summary>
    /// <see cref="IReadDeviceParameterInterfaceVersionCommand"/>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetVersionV1 instead.")]
    public class ReadDeviceParameterInterfaceVersionCommand : PerConnectionCache<ILogicalParameterInterfaceVersion>, IReadDeviceParameterInterfaceVersionCommand
    {
        #region Dependencies

        /// <summary>
        /// Set by the component framework; used only on a cache miss or a forced read.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IReadParameterInterfaceVersionCommandFactory _commandFactory;

        #endregion Dependencies

        #region IHasCommandCode Members

        public byte CommandCode => _commandFactory.CommandCode;

        #endregion IHasCommandCode Members

        #region ILpiAidVersionQueryProvider Members

        /// <summary>
        /// Gets version information about the device parameter interface.
        /// </summary>
        /// <param name="forceRead">Should the info be read from printer or come from a cache.</param>
        /// <returns>The device's parameter interface version information.</returns>
        public async Task<ILogicalParameterInterfaceVersion> GetDeviceLogicalParameterInterfaceVersionAsync(bool forceRead = false)
        {
            // The lock covers the whole check-read-store sequence. Releasing it earlier would let
            // two callers both see an empty cache and both query the device.
            using (await CacheLock.LockAsync().ConfigureAwait(false))
            {
                // A null cache means nothing has been read yet. forceRead set to true always
                // bypasses the cache and overwrites it.
                if (!forceRead && CachedAidState != null)
                    return CachedAidState;

                var command = _commandFactory.CreateCommand();
                var result = await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
                // The result is stored on forced reads too, so later unforced calls see the newest
                // value. If the command throws, this line is not reached and the earlier cached
                // value stays.
                CachedAidState = result;
                return CachedAidState;
            }
        }
        #endregion ILpiAidVersionQueryProvider Members

        #region IHasCapabilityBit Members

        /// <summary>
        /// Forwarded from the factory, like the command code.
        /// </summary>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        #endregion IHasCapabilityBit Members
    }
}

/*
 * Picks the connection manager type from the programmer model. When
 * IsZenrovioRemoteFittingProgrammer is true it returns a RemoteDeviceConnectionManager, which
 * caches dropped connections for restoration; otherwise it returns a plain
 * DeviceConnectionManager. Both get the same recoverability callback, and each call builds a new
 * instance.
 */
using System;
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.Connection
{
    public class DeviceConnectionManagerFactory : IDeviceConnectionManagerFactory
    {
        private readonly IProgrammerModel _programmerModel;

        public DeviceConnectionManagerFactory(IProgrammerModel programmerModel)
        {
            _programmerModel = programmerModel.ThrowIfNull(nameof(programmerModel));
        }

        public IDeviceConnectionManager GetDeviceConnectionManager(Func<bool> fittingIsRecoverable)
        {
            if (_programmerModel.IsZenrovioRemoteFittingProgrammer)
            {
                return new RemoteDeviceConnectionManager(fittingIsRecoverable);
            }

            return new DeviceConnectionManager(fittingIsRecoverable);
        }
    }
}

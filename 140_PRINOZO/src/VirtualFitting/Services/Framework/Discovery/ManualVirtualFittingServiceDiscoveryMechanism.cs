using System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.Framework.Discovery
{
    /// <summary>
    /// A <see cref="VirtualFittingServiceDiscoveryMechanism"/> that knows only the service factories it is given.
    /// </summary>
    public class ManualVirtualFittingServiceDiscoveryMechanism : VirtualFittingServiceDiscoveryMechanism
    {
        public ManualVirtualFittingServiceDiscoveryMechanism(IEnumerable<VirtualFittingServiceFactory> availableServiceFactories, IEnumerable<Type> knownTypes = null) :
            base(Manual(availableServiceFactories, knownTypes))
        {
        }
    }
}

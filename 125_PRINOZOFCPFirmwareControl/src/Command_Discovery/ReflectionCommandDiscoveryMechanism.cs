/*
 * Finds command factories by scanning assembly files, delegating to a generic
 * ReflectionComponentDiscoveryMechanism built in the constructor. By default it searches files
 * matching *FCP.FirmwareServices*.dll through all subdirectories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.FCP.FirmwareControl.Command_Discovery
{
    public class ReflectionCommandDiscoveryMechanism : CommandDiscoveryMechanism
    {
        private readonly ReflectionComponentDiscoveryMechanism<DeviceComponentFactory, IDeviceContext> _mechanism;

        public ReflectionCommandDiscoveryMechanism(bool mustFindOne = false, string assemblyDirectory = null, string searchPattern = "*FCP.FirmwareServices*.dll", SearchOption searchDepth = SearchOption.AllDirectories)
        {
            // mustFindOne, the directory, the pattern and the depth are passed through unchanged
            // and the last argument is always null. They are fixed at construction, so a different
            // search needs a new instance.
            _mechanism = new ReflectionComponentDiscoveryMechanism<DeviceComponentFactory, IDeviceContext>(mustFindOne, assemblyDirectory, searchPattern, searchDepth, null);
        }

        public override IEnumerable<DeviceComponentFactory> AvailableComponents(Action<Type, Exception> onLoadError = null)
        {
            return _mechanism.AvailableComponents(onLoadError);
        }

        public override IEnumerable<Type> SerializationKnownTypes()
        {
            return _mechanism.SerializationKnownTypes();
        }
    }
}

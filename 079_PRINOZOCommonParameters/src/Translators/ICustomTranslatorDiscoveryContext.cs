using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.Common.Parameters.Translators
{
    /// <summary>
    /// What a custom translator factory learns of the device it translates for.
    /// </summary>
    public interface ICustomTranslatorDiscoveryContext
    {
        /// <summary>The device's components (protocol, hearing aid...).</summary>
        IComponentContainer ComponentContainer { get; }

        IContainsParameterName AvailableParameters { get; }

        FirmwareConfigurationVersion FirmwareConfigurationVersion { get; }

        /// <summary>Subscribes a handler to the commit of written values; does nothing where values are not buffered.</summary>
        void SubscribeToCommit(EventHandler onCommit);
    }
}

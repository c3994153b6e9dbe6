using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Wireless implementation of Refresh memory command <seealso cref="RefreshMemoryCommand"/>.
    /// </summary>
    /// <seealso cref="PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations.RefreshMemoryCommand" />
    public class RefreshMemoryOnBleDeviceCommand : RefreshMemoryCommand, IDependencyResolutionListener
    {
        /// <summary>
        /// The gatt characteristic changed notifier
        /// </summary>
        [NeedsDependency]
        private readonly IGattCharacteristicChangedNotifier _gattCharacteristicChangedNotifier;

        /// <summary>
        /// Initializes a new instance of the <see cref="RefreshMemoryOnBleDeviceCommand" /> class.
        /// </summary>
        /// <param name="gattCharacteristicChangedNotifier">The gatt characteristic changed notifier.</param>
        /// <param name="commandCode">The command code.</param>
        public RefreshMemoryOnBleDeviceCommand(IGattCharacteristicChangedNotifier gattCharacteristicChangedNotifier = null, byte commandCode = 0x0A): base(commandCode)
        {
            // May be null here; the field is expected to be filled by dependency injection before
            // the subscription.
            _gattCharacteristicChangedNotifier = gattCharacteristicChangedNotifier;
        }

        /// <inheritdoc />
        public void OnDependenciesResolved()
        {
            // The subscription waits for dependency resolution so that an injected notifier is
            // present.
            _gattCharacteristicChangedNotifier.CharacteristicChanged += OnGattCharacteristicChanged;
        }

        /// <summary>
        /// On GATT characteristic changed - call OnPresetChanged when the indicated characteristic is the parameter set
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="CharacteristicChangedEventArgs"/> instance containing the event data.</param>
        private void OnGattCharacteristicChanged(object sender, CharacteristicChangedEventArgs args)
        {
            // Reuses the legacy command's UUID so that both refresh variants react to the same
            // preset characteristic.
            if (args.CharacteristicUuid == LegacyRefreshMemoryOnBleDeviceCommand.ActivePresetGattCharacteristicUuid)
            {
                OnPresetChanged();
            }
        }
    }


}

using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;
using System;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Command for refreshing memory for devices with legacy implementation of Refresh Memory Command
    /// </summary>
    /// <seealso cref="PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations.CommonLegacyRefreshMemoryCommand" />
    /// <seealso cref="PRINOZO.Common.ComponentFramework.IDependencyResolutionListener" />
    public class LegacyRefreshMemoryOnBleDeviceCommand : CommonLegacyRefreshMemoryCommand, IDependencyResolutionListener
    {
        /// <summary>
        /// Characteristic UUID for getting the active parameter set.
        /// </summary>
        internal static readonly Uuid
                ActivePresetGattCharacteristicUuid =
                    Uuid.ParseFromHexString("896c978e-d4ea-11e1-af4a-58b035fea743", '-');

        /// <summary>
        /// The gatt characteristic changed notifier
        /// </summary>
        [NeedsDependency]
        private readonly IGattCharacteristicChangedNotifier _gattCharacteristicChangedNotifier;

        /// <summary>
        /// Initializes a new instance of the <see cref="LegacyRefreshMemoryOnBleDeviceCommand" /> class.
        /// </summary>
        /// <param name="gattCharacteristicChangedNotifier">The gatt characteristic changed notifier.</param>
        /// <param name="commandCode">The command code.</param>
        public LegacyRefreshMemoryOnBleDeviceCommand(IGattCharacteristicChangedNotifier gattCharacteristicChangedNotifier = null, byte commandCode = 0x0A): base(commandCode)
        {
            // May be null here; the field is expected to be filled by dependency injection before
            // OnDependenciesResolved subscribes to it.
            _gattCharacteristicChangedNotifier = gattCharacteristicChangedNotifier;
        }

        /// <inheritdoc />
        public void OnDependenciesResolved()
        {
            // Subscribes only after dependencies are resolved, because the notifier can be
            // injected later than construction.
            _gattCharacteristicChangedNotifier.CharacteristicChanged += OnGattCharacteristicChanged;
        }

        /// <summary>
        /// On GATT characteristic changed - call OnPresetChanged when the indicated characteristic is the parameter set
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="CharacteristicChangedEventArgs"/> instance containing the event data.</param>
        private void OnGattCharacteristicChanged(object sender, CharacteristicChangedEventArgs args)
        {
            // Every characteristic change raises this event, so only the active preset UUID
            // triggers a memory refresh; other characteristics are ignored.
            if (args.CharacteristicUuid == ActivePresetGattCharacteristicUuid)
            {
                OnPresetChanged();
            }
        }
    }


}

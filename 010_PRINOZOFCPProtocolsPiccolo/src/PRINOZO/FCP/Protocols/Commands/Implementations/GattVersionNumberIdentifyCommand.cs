/*
 * Identifies the application over Bluetooth GATT. It returns the byte at index 11 of the version
 * number data read by the base class. CreateIfSupportedFor blocks on service discovery and returns
 * null when the access object is null or the service is not found.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Protocols.Commands.Implementations {
    public class GattVersionNumberIdentifyCommand : GattVersionNumberCommand, IIdentifyCommand {
        public static readonly Uuid ShipServiceUuid = new Uuid(
            "43a7fe35b05845afe111ead418956c89".GetBytesFromHexString().Reverse().ToArray());

        private const int ApplicationIdCharacteristicValueIndex = 11;

        public GattVersionNumberIdentifyCommand(IBluetoothGattAccess gattAccess = null) : base(gattAccess) {
        }

        public async Task<int> IdentifyApplicationIdAsync() {
            var versionNumberData = await GetVersionNumberDataAsync(false).ConfigureAwait(false);
            // Missing data throws InvalidOperationException rather than returning an id.
            if (versionNumberData == null) {
                throw new InvalidOperationException("ReadCharacteristic returned no data.");
            }
            // At least 12 bytes are needed for index 11 to exist.
            if (versionNumberData.Length < 12) {
                throw new InvalidOperationException("ReadCharacteristic returned insufficient data.");
            }
            return versionNumberData[ApplicationIdCharacteristicValueIndex];
        }

        public int IdentifyApplicationId() {
            return IdentifyApplicationIdAsync().AwaitSynchronously();
        }

        public static GattVersionNumberIdentifyCommand CreateIfSupportedFor(IBluetoothGattAccess gattAccess) {
            if (gattAccess == null || !gattAccess.DiscoverServiceAsync(ShipServiceUuid).AwaitSynchronously()) {
                return null;
            }
            
            return new GattVersionNumberIdentifyCommand(gattAccess);
        }
    }
}

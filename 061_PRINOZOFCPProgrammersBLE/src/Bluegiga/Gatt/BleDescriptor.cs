/*
 * Represents a descriptor found by a find-information event. Its handle and type come straight
 * from the event, and its type doubles as its UUID.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Gatt
{
    internal class BleDescriptor : BleAttribute, IBleDescriptor
    {
        public BleDescriptor(int handle, Uuid attributeType, IBleCharacteristic characteristic)
            : base(handle, attributeType)
        {
            this.ContainingCharacteristic = characteristic;
        }

        public Uuid Uuid => this.AttributeType;
        public IBleCharacteristic ContainingCharacteristic { get; }
        /// <summary>
        /// A descriptor spans one handle, so when a characteristic checks for completion, the
        /// descriptor's end handle is its own handle.
        /// </summary>
        public int EndHandle => Handle;

        #region construction
        public static BleDescriptor ParseFromAttributeValueEventResponse(in AttClientFindInformationFoundEvent eventResponse, IBleCharacteristic containingCharacteristic) => new BleDescriptor(eventResponse.AttributeHandle, eventResponse.CharacteristicType, containingCharacteristic);
        #endregion construction
    }
}

/*
 * Builds a characteristic from an attribute-value event that carries a characteristic declaration,
 * and exposes its value attribute, properties, parent service and descriptor map. The declaration
 * bytes give the properties, the value handle and the value UUID. The event's own handle becomes
 * the start of the range, and the caller supplies the end.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Gatt
{
    internal class BleCharacteristic : BleAttributeWithDescendents<IBleDescriptor>, IUpdateableGattCharacteristic
    {
        public BleCharacteristic(IBleService containingService, int startHandle, int endHandle, IBleAttribute characteristicValueAttribute, CharacteristicProperties properties)
            : base(startHandle, endHandle, characteristicValueAttribute.AttributeType, ZenrovioBleUuids.CharacteristicDeclarationAttributeType)
        {
            this.ContainingService = containingService.ThrowIfNull(nameof(containingService));
            this.ValueHandle = characteristicValueAttribute;
            this.Properties = properties;
        }

        public CharacteristicProperties Properties { get; set; }
        public IBleAttribute ValueHandle { get; set; }
        public IReadOnlyDictionary<Uuid, IBleDescriptor> Descriptors => _descendents;
        public IBleService ContainingService { get; }

        public bool AllDescriptorsDiscovered => GetIsAttributeDescendentDiscoveryComplete();

        #region construction
        public static BleCharacteristic ParseFromAttributeValueEventResponse(in AttClientAttributeValueEvent eventResponse, IBleService containingService, int endHandle)
        {
            //remember no length byte prefix!
            var eventResponseAttributeByteArray = eventResponse.AttributeValue;
            // Byte 0 holds the property flags, bytes 1-2 hold the value handle, and every byte
            // after that is the value UUID; an empty payload throws here.
            var properties = (CharacteristicProperties)eventResponseAttributeByteArray.Data.Span[0];
            var remainingData = eventResponseAttributeByteArray.Data.Span.Slice(1);

            var characteristicValueHandle = remainingData.ParseIntegerFromSpan(2, true);
            remainingData = remainingData.Slice(2);
            // The UUID bytes are reversed before the Uuid is built, so the last byte on the wire
            // comes first.
            var characteristicValueType = new Uuid(remainingData.ToArray().Reverse().ToArray());

            return new BleCharacteristic(containingService, eventResponse.AttributeHandle, endHandle, new BleAttribute(characteristicValueHandle, characteristicValueType), properties);
        }
        #endregion construction
    }
}

using Zenrovio.DALNOREN.NordicBLE.BLE;
using PRINOZO.FCP.Programmers.Connection.Gatt;

using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using System;

namespace PRINOZO.FCP.Programmers.BLE.Nordic
{
    public static class IUUIDExtensions
    {
        /// <summary>
        /// Mirror of ToNordicUUID: short aliases are copied as they are, and 128-bit keys are
        /// reversed back into host order.
        /// </summary>
        public static Uuid ToDORMEREX2Uuid(this IUUID uuid)
        {
            switch (uuid.ValType)
            {
                case UUIDType.Type16:
                case UUIDType.Type32:
                    return new Uuid(uuid.Value.ToArray());

                case UUIDType.Type128:
                    {
                        var data = uuid.As128BitKey.ToArray();
                        Array.Reverse(data);
                        return new Uuid(data);
                    }

                default:
                    // Any other value type has no host form, so it is rejected.
                    throw new ArgumentOutOfRangeException(nameof(uuid), $"Unknown value type {uuid.ValType}");

            }
        }
    }
}

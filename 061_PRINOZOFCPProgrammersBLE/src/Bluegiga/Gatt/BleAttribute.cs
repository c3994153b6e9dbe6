/*
 * Holds a GATT attribute as a fixed pair of handle and attribute-type UUID. Services,
 * characteristics and descriptors in this layer all build on this shape.
 */
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Gatt
{
    public interface IBleAttribute
    {
        int Handle { get; }
        Uuid AttributeType { get; }
    }

    public class BleAttribute : IBleAttribute
    {
        public int Handle { get; }
        public Uuid AttributeType { get; }

        public BleAttribute(int handle, Uuid attributeType)
        {
            this.Handle = handle;
            this.AttributeType = attributeType;
        }
    }
}

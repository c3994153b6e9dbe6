/*
 * Holds BLE characteristic values: an untyped byte-array form, a generic typed form that also
 * exposes its data as object, and a wrapper for a numeric handle.
 */
namespace PRINOZO.FCP.ProgrammerSDK.BLE.Framework
{
    public class BLECharacteristic
    {
        public BLECharacteristic(BLEUUID guid)
        {
            Guid = guid;
        }

        public BLEUUID Guid { get; set; }
        public byte[] Value { get; set; }
        public System.Type GetCharacteristicType()
        {
            return typeof(byte[]);
        }
    }

    public class BLECharacteristic<T>
    {
        public BLECharacteristic(BLEUUID guid)
        {
            Uuid = guid;
        }

        public object RawData { 
            get => Data;
            // The setter casts to T, so a value of another type throws InvalidCastException, and
            // null works only when T is a reference or nullable type.
            set => Data = (T)value;
        }

        public T Data { get; set; }
        public BLEUUID Uuid { get; set; }
        public System.Type GetCharacteristicType()
        {
            return typeof(T);
        }
    }
    public class BLECharacteristicHandle
    {
        public ushort Handle;
        public BLECharacteristicHandle(ushort handle)
        {
            Handle = handle;
        }

    }
}

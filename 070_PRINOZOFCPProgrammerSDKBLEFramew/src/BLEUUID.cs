namespace PRINOZO.FCP.ProgrammerSDK.BLE.Framework
{
    /// <summary>
    /// A characteristic's UUID as the bytes the hearing aid reports it with.
    /// </summary>
    public class BLEUUID
    {
        public BLEUUID(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }

        public override string ToString() => System.BitConverter.ToString(Bytes);

        /// <summary>The UUID in host (big-endian) order, as the GATT layer names it.</summary>
        public PRINOZO.FCP.Programmers.Connection.Gatt.Uuid ToDORMEREX2Uuid()
            => new PRINOZO.FCP.Programmers.Connection.Gatt.Uuid(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Reverse(Bytes)));
    }
}

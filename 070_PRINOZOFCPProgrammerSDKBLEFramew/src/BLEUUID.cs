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
    }
}

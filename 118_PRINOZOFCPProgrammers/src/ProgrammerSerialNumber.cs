namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// A programmer identity that is only its serial number.
    /// </summary>
    public class ProgrammerSerialNumber : IHasSerialNumber
    {
        public ProgrammerSerialNumber(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public string SerialNumber { get; }

        public override string ToString() => SerialNumber;
    }
}

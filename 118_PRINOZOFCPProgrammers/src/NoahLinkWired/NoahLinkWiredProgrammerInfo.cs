/*
 * Immutable value describing a wired programmer by name, serial number and COM port, with value
 * equality over all three fields, so two instances match only when every field matches.
 */
namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
    public readonly struct NoahLinkWiredProgrammerInfo
    {
        public NoahLinkWiredProgrammerInfo(string name, string serialNumber, int comPort)
        {
            this.Name = name;
            this.SerialNumber = serialNumber;
            this.ComPort = comPort;
        }

        public string Name { get; }

        public string SerialNumber { get; }

        public int ComPort { get; }

        public override bool Equals(object obj)
        {
            // Any object that is not this struct, including null or a boxed value of another type,
            // compares unequal.
            if (obj is NoahLinkWiredProgrammerInfo other)
            {
                return Name == other.Name && SerialNumber == other.SerialNumber && ComPort == other.ComPort;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields through a value tuple, which keeps hash codes
            // consistent with Equals.
            return (Name, SerialNumber, ComPort).GetHashCode();
        }

        /// <summary>
        /// Both operators defer to Equals, so == and Equals always agree.
        /// </summary>
        public static bool operator ==(NoahLinkWiredProgrammerInfo left, NoahLinkWiredProgrammerInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(NoahLinkWiredProgrammerInfo left, NoahLinkWiredProgrammerInfo right)
        {
            return !(left == right);
        }
    }
}

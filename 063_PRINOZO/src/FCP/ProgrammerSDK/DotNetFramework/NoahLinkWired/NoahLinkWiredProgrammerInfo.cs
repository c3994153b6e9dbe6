/*
 * Immutable value describing a wired programmer by name, serial number and COM port, compared
 * field by field so equal values match in equality checks and hashed collections.
 */
using System;

namespace PRINOZO.FCP.ProgrammerSDK.DotNetFramework.NoahLinkWired
{
    public readonly struct NoahLinkWiredProgrammerInfo
    {
        #region Constructors

        public NoahLinkWiredProgrammerInfo(string name, string serialNumber, int comPort)
        {
            this.Name = name;
            this.SerialNumber = serialNumber;
            this.ComPort = comPort;
        }

        #endregion

        #region Properties

        public string Name { get; }
        
        public string SerialNumber { get; }

        public int ComPort { get; }

        #endregion

        #region Methods

        public override bool Equals(object obj)
        {
            // Any other type, including null, gives false; static object.Equals treats two null
            // strings as equal and compares non-null strings by value.
            if (obj is NoahLinkWiredProgrammerInfo denoLink)
            {
                return Equals(Name, denoLink.Name) &&
                       Equals(SerialNumber, denoLink.SerialNumber) &&
                       ComPort == denoLink.ComPort;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields Equals compares, so equal instances hash alike, even
            // with null strings.
            return (Name, SerialNumber, ComPort).GetHashCode();
        }

        #endregion

        #region Operators

        /// <summary>
        /// Both operators go through Equals, so they agree with it.
        /// </summary>
        public static bool operator ==(NoahLinkWiredProgrammerInfo left, NoahLinkWiredProgrammerInfo right) => left.Equals(right);

        public static bool operator !=(NoahLinkWiredProgrammerInfo left, NoahLinkWiredProgrammerInfo right) => !(left == right);

        #endregion
    }
}

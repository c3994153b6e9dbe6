using System.Text;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    ///  class <c>Version</c> provides programmer version info
    /// </summary>
    public struct Version
    {
        /// <summary>
        ///  <c>HardwareVersionMsb</c> provides programmer hardware version info - MSB
        /// </summary>
        public byte HardwareVersionMsb { get; set; }

        /// <summary>
        ///  <c>HardwareVersionLsb</c> provides programmer hardware version info - LSB
        /// </summary>
        public byte HardwareVersionLsb { get; set; }

        /// <summary>
        ///  <c>FirmwareVersionMajor</c> provides programmer firmware version info - Major
        /// </summary>
        public byte FirmwareVersionMajor { get; set; }

        /// <summary>
        ///  <c>FirmwareVersionMinor</c> provides programmer firmware version info - Minor
        /// </summary>
        public byte FirmwareVersionMinor { get; set; }

        /// <summary>
        ///  <c>FirmwareBuildMsb</c> provides programmer firmware version info - Build MSB
        /// </summary>
        public byte FirmwareBuildMsb { get; set; }

        /// <summary>
        ///  <c>FirmwareBuildLsb</c> provides programmer firmware version info - Build LSB
        /// </summary>
        public byte FirmwareBuildLsb { get; set; }

        /// <summary>
        ///  <c>Property GetHardwareVersion</c> gets programmer hardware version as string
        /// </summary>
        public string GetHardwareVersion
        {
            get
            {
                StringBuilder stateString = new StringBuilder();
                stateString.Append(
                    HardwareVersionMsb.ToString() + "." +
                    HardwareVersionLsb.ToString()
                    );

                return stateString.ToString();
            }
        }

        /// <summary>
        ///  <c>Property GetFirmwareVersion</c> gets programmer firmware version as string
        /// </summary>
        public string GetFirmwareVersion
        {
            get
            {
                StringBuilder stateString = new StringBuilder();
                stateString.Append(
                    FirmwareVersionMajor.ToString() + "." +
                    FirmwareVersionMinor.ToString() + "." +
                    FirmwareBuildMsb.ToString() + FirmwareBuildLsb.ToString()
                    );
                return stateString.ToString();
            }
        }


        public override bool Equals(object obj)
        {
            if (!(obj is Version))
                return false;

            // The cast to Version is only reached after the type check, so null and other types
            // return false.
            return this.Equals((Version)obj);
        }

        /// <summary>
        /// All six bytes must match; versions that print the same build string can still be
        /// unequal.
        /// </summary>
        public bool Equals(Version other)
        {

            if (this.HardwareVersionMsb != other.HardwareVersionMsb)
                return false;

            if (this.HardwareVersionLsb != other.HardwareVersionLsb)
                return false;

            if (this.FirmwareVersionMajor != other.FirmwareVersionMajor)
                return false;

            if (this.FirmwareVersionMinor != other.FirmwareVersionMinor)
                return false;

            if (this.FirmwareBuildMsb != other.FirmwareBuildMsb)
                return false;

            if (this.FirmwareBuildLsb != other.FirmwareBuildLsb)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // XOR of the six bytes gives hashes from 0 to 255 only, and swapped fields such as 1.2
            // and 2.1 collide; equality is unaffected.
            return HardwareVersionMsb ^
                HardwareVersionLsb ^
                FirmwareVersionMajor ^
                FirmwareVersionMinor ^
                FirmwareBuildMsb ^
                FirmwareBuildLsb;
        }

        /// <summary>
        /// As a struct, Version can never be null, so == always compares field by field.
        /// </summary>
        public static bool operator ==(Version v1, Version v2)
        { return v1.Equals(v2); }

        public static bool operator !=(Version v1, Version v2)
        { return !v1.Equals(v2); }
    }
}

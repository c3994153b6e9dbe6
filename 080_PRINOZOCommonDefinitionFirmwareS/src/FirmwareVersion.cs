/*
 * Represents a five-part firmware version (Platform, Program, Milestone, Revision, Build) with
 * value equality, ordering, and text and numeric forms. As with the configuration version, the
 * dotted String property is the only serialized member, using ToString to write and Parse to read.
 * Unlike it, the five numbers have public setters, and == is overloaded to compare values.
 * FirmwarePlatform maps the raw platform and program numbers onto the shared platform enum, and
 * IsStandalone is the flag the configuration version's IsStandalone check reads from mapped
 * versions.
 */
using System;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;
using JsonIgnoreAttribute = System.Text.Json.Serialization.JsonIgnoreAttribute;
using XmlIgnoreAttribute = System.Xml.Serialization.XmlIgnoreAttribute;

namespace PRINOZO.Common.Definition.FirmwareStructures
{
    [ProtoContract]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class FirmwareVersion : IEquatable<FirmwareVersion>, IComparable<FirmwareVersion>
    {
        /// <summary>
        /// Any int is stored as given, and no range is checked.
        /// </summary>
        public FirmwareVersion(int platform, int program, int milestone, int revision, int build)
        {
            Platform = platform;
            Program = program;
            Milestone = milestone;
            Revision = revision;
            Build = build;
        }

        /// <summary>
        /// Direct calls fail to compile because of the Obsolete error flag. Reflection can still
        /// construct an instance, leaving every number at 0 until String is set.
        /// </summary>
        [Obsolete("Use the FirmwareVersion constructor that takes initial values.", true)]
        public FirmwareVersion()
        {
        }

        [JsonIgnore]
        [XmlIgnore]
        public int Platform { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public int Program { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public int Milestone { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public int Revision { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public int Build { get; set; }

        [JsonIgnore]
        public FirmwarePlatform FirmwarePlatform
        {
            get
            {
                // This numbering differs from the PlatformID mapping in
                // FirmwareConfigurationVersion: there 5 is Mersenne, here it is Turing. Platform 6
                // splits on Program: 6.6.x gives Lamarr, while any other program gives Faraday.
                // Platform 8 also gives Lamarr, and 9 and 10 both give Mozart.
                switch (Platform)
                {
                    case 1:
                        return FirmwarePlatform.Mersenne;
                    case 2:
                        return FirmwarePlatform.Marconi;
                    case 3:
                        return FirmwarePlatform.Morse;
                    case 4:
                        return FirmwarePlatform.Tesla;
                    case 5:
                        return FirmwarePlatform.Turing;
                    case 6:
                        switch (Program)
                        {
                            case 6:
                                return FirmwarePlatform.Lamarr;
                            default:
                                return FirmwarePlatform.Faraday;
                        }

                    case 7:
                        return FirmwarePlatform.Hopper;
                    case 8:
                        return FirmwarePlatform.Lamarr;
                    case 9:
                    case 10:
                        return FirmwarePlatform.Mozart;
                    case 11:
                        return FirmwarePlatform.NyquistBeta;
                    case 12:
                        return FirmwarePlatform.Nyquist;
                    default:
                        return FirmwarePlatform.Unknown;
                }
            }
        }

        [JsonIgnore]
        public bool IsStandalone => Program >= 200;

        /// <summary>
        /// This allows the version string to be imported using the YAXLib serializer
        /// </summary>
        [JsonProperty]
        [ProtoMember(1)]
        [System.Xml.Serialization.XmlAttribute]
        [YAXSerializableField]
        [YAXAttributeForClass]
        public string String
        {
            get => ToString();
            set
            {
                // Parse runs first, so a bad string throws before any of the five numbers change.
                var ver = Parse(value);
                Platform = ver.Platform;
                Program = ver.Program;
                Milestone = ver.Milestone;
                Revision = ver.Revision;
                Build = ver.Build;
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FirmwareVersion);
        }

        public bool Equals(FirmwareVersion other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Platform == other.Platform && Program == other.Program && Milestone == other.Milestone && Revision == other.Revision && Build == other.Build;
        }

        public int CompareTo(FirmwareVersion other)
        {
            // Null sorts before every instance, whereas FirmwareConfigurationVersion.CompareTo
            // throws. The first key is the raw Platform number, not the FirmwarePlatform enum.
            if (other is null)
            {
                return 1;
            }

            var result = Platform.CompareTo(other.Platform);
            if (result != 0)
            {
                return result;
            }

            result = Program.CompareTo(other.Program);
            if (result != 0)
            {
                return result;
            }

            result = Milestone.CompareTo(other.Milestone);
            if (result != 0)
            {
                return result;
            }

            result = Revision.CompareTo(other.Revision);
            if (result != 0)
            {
                return result;
            }

            result = Build.CompareTo(other.Build);
            return result;
        }

        public override int GetHashCode()
        {
            // The shifts give each part its own bit range when values fit the commented widths.
            // Wider values overlap through XOR, but equal versions still hash alike.
            var hashcode = Platform << 28 ^   // 4 bits
                           Program << 20 ^    // 8 bits
                           Milestone << 16 ^  // 4 bits
                           Revision << 8 ^    // 8 bits
                           Build;             // 8 bits
            return hashcode;
        }

        public override string ToString()
        {
            // The output form is the one that Parse accepts, for example "2.3.0.39.51".
            return $"{Platform}.{Program}.{Milestone}.{Revision}.{Build}";
        }

        public static bool operator <=(FirmwareVersion left, FirmwareVersion right)
        {
            // A null left operand throws NullReferenceException in all four ordering operators. A
            // null right operand just sorts first.
            return left.CompareTo(right) <= 0;
        }

        public static bool operator >=(FirmwareVersion left, FirmwareVersion right)
        {
            return left.CompareTo(right) >= 0;
        }

        public static bool operator <(FirmwareVersion left, FirmwareVersion right)
        {
            return left.CompareTo(right) < 0;
        }

        public static bool operator >(FirmwareVersion left, FirmwareVersion right)
        {
            return left.CompareTo(right) > 0;
        }

        public static bool operator ==(FirmwareVersion left, FirmwareVersion right)
        {
            // Two nulls are equal, a single null is unequal, and otherwise the comparison is by
            // value through Equals.
            if (left is null)
            {
                if (right is null)
                {
                    return true;
                }

                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(FirmwareVersion left, FirmwareVersion right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Converts this object into an Int64 where each segment has a constant number of space.
        /// </summary>
        public long AsInt64()
        {
            // Uses the same slot layout as FirmwareConfigurationVersion.AsInt64. For 2.3.0.39.51
            // the result is 20,030,000,003,900,051.
            return (long)Platform * 10_000_000_000_000_000 +
                   (long)Program * 10_000_000_000_000 +
                   (long)Milestone * 1_000_000_000 +
                   (long)Revision * 100_000 +
                   (long)Build * 1;
        }

        public string GetDisplayString(bool simplified = true)
        {
            if (Build != 0)
            {
                // If we're trying to communicate a firmware that has a build number,
                // we can't simplify it.
                return ToString();
            }

            if (!simplified)
            {
                // If simplified is false, give them what they want.
                return $"{Platform}.{Program}.{Milestone}.{Revision}";
            }

            // The simplified form drops Revision even when it is non-zero.
            return $"{Platform}.{Program}.{Milestone}";
        }

        public static FirmwareVersion Parse(string version)
        {
            // A null string throws NullReferenceException from Split. Empty or non-numeric parts
            // become ArgumentException, while OverflowException passes through. Four parts give
            // Build 0, and any other count, such as "1.2.3", is rejected.
            var chunks = version.Split('.');
            int[] values;
            try
            {
                values = chunks.Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            }
            catch (FormatException)
            {
                throw new ArgumentException($"Incorrect FirmwareVersion format {version}. " +
                                            $"Use numeric values in the format \"Platform.Program.Milestone.Revision.Build\"");
            }

            switch (values.Length)
            {
                case 4:
                    return new FirmwareVersion(values[0], values[1], values[2], values[3], 0);
                case 5:
                    return new FirmwareVersion(values[0], values[1], values[2], values[3], values[4]);
            }

            throw new ArgumentException($"Incorrect FirmwareVersion format {version}. " +
                                            $"Use numeric values in the format \"Platform.Program.Milestone.Revision.Build\"");
        }
    }
}

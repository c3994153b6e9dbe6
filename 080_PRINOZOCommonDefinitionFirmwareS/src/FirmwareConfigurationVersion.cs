/*
 * Models a five-part firmware configuration version (platform ID, platform version, firmware ID,
 * fitting breaking number and fitting compatible number) as a value with field-wise equality and
 * an ordering. The only serialized member is the dotted String property. Its getter calls ToString
 * and its setter runs Parse, so the protobuf, JSON, XML and YAXLib mappings all carry the version
 * as text. Instances come from the constructor, Parse, TryParse, or the InferFromFilepath
 * overloads, which read dotted or underscore-separated numbers out of file paths. A companion
 * exception carries an unsupported version and stores it as that same text when it is serialized.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures.FirmwareVersionMapping;
using PRINOZO.Common.Extensions.System;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;
using JsonIgnoreAttribute = System.Text.Json.Serialization.JsonIgnoreAttribute;

namespace PRINOZO.Common.Definition.FirmwareStructures
{
    /// <summary>
    /// Callers cannot set the five numbers one at a time, because their setters are private. The
    /// public String setter is the only path that changes them, and it overwrites all five at once.
    /// </summary>
    [ProtoContract]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class FirmwareConfigurationVersion : IEquatable<FirmwareConfigurationVersion>,
        IComparable<FirmwareConfigurationVersion>
    {
        // Lazy initialized fields, no need for thread safety
        private static FirmwareConfigurationVersion _empty;
        /// <summary>
        /// Each regex is built on first use and then cached. If two threads race, each may build
        /// one, and the later assignment simply replaces the earlier.
        /// </summary>
        private static Regex _dotVersionRegex;
        private static Regex _underscoreVersionRegex;

        /// <summary>
        /// Empty is 0.0.0.0.0. IsInitialized compares against it by value, so a racing first read
        /// that creates two instances still gives the same answer.
        /// </summary>
        public static FirmwareConfigurationVersion Empty =>
            _empty == null ? _empty = new FirmwareConfigurationVersion(0, 0, 0, 0, 0) : _empty;

        /// <summary>
        /// JsonIgnore here is the System.Text.Json attribute. Together with Newtonsoft's opt-in
        /// mode and XmlIgnore, this means these numbers are only ever written through String.
        /// </summary>
        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public int PlatformID { get; private set; }

        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public int PlatformVersion { get; private set; }

        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public int FirmwareID { get; private set; }

        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public int FittingBreakingVersion { get; private set; }

        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public int FittingCompatibleVersion { get; private set; }

        /// <summary>
        /// Any int is stored as given, and no range is checked here.
        /// </summary>
        public FirmwareConfigurationVersion(int platformID, int platformVersion, int firmwareID,
            int fittingBreakingVersion,
            int fittingCompatibleVersion)
        {
            PlatformID = platformID;
            PlatformVersion = platformVersion;
            FirmwareID = firmwareID;
            FittingBreakingVersion = fittingBreakingVersion;
            FittingCompatibleVersion = fittingCompatibleVersion;
        }

        /// <summary>
        /// Direct calls fail to compile because the Obsolete error flag is true. Construction by
        /// reflection still reaches this constructor and leaves all five numbers at 0 until String
        /// is set.
        /// </summary>
        [Obsolete("Use the FirmwareConfigurationVersion constructor that takes initial values.", true)]
        public FirmwareConfigurationVersion()
        {
        }

        [ProtoMember(1)]
        [JsonProperty]
        [System.Xml.Serialization.XmlAttribute]
        [YAXSerializableField]
        [YAXAttributeForClass]
        public string String
        {
            get => ToString();
            // Parse runs before any assignment, so an invalid string throws and leaves the current
            // five values unchanged.
            set
            {
                var fcv = Parse(value);
                PlatformID = fcv.PlatformID;
                PlatformVersion = fcv.PlatformVersion;
                FirmwareID = fcv.FirmwareID;
                FittingBreakingVersion = fcv.FittingBreakingVersion;
                FittingCompatibleVersion = fcv.FittingCompatibleVersion;
            }
        }

        [JsonIgnore]
        public FirmwarePlatform FirmwarePlatform
        {
            get
            {
                // IDs outside these twelve cases give Unknown. Sorting uses the enum's own order,
                // not these ID numbers.
                switch (PlatformID)
                {
                    case 12:
                        return FirmwarePlatform.Roxo;
                    case 5:
                        return FirmwarePlatform.Mersenne;
                    case 6:
                        return FirmwarePlatform.Marconi;
                    case 7:
                        return FirmwarePlatform.Morse;
                    case 8:
                        return FirmwarePlatform.Tesla;
                    case 9:
                        return FirmwarePlatform.Turing;
                    case 10:
                        return FirmwarePlatform.Faraday;
                    case 11:
                        return FirmwarePlatform.Hopper;
                    case 20:
                        return FirmwarePlatform.Lamarr;
                    case 21:
                        return FirmwarePlatform.Mozart;
                    case 22:
                        return FirmwarePlatform.NyquistBeta;
                    case 23:
                        return FirmwarePlatform.Nyquist;
                    default:
                        return FirmwarePlatform.Unknown;
                }
            }
        }

        public bool IsStandalone(ICommonDataPath commonDataPath, IFirmwareVersionMapProvider firmwareVersionMapProvider = null)
        {
            // The provider defaults to FirmwareVersionMapProvider.Common, and Load runs on every
            // call here.
            firmwareVersionMapProvider ??= FirmwareVersionMapProvider.Common;
            var firmwareVersionMap = firmwareVersionMapProvider.Load(commonDataPath);
            // A missing map counts as not standalone rather than raising an error.
            if (firmwareVersionMap == null)
            {
                return false;
            }

            // Returns true when at least one firmware version mapped to this configuration has
            // IsStandalone set; an empty result gives false.
            var firmwareVersions = firmwareVersionMap.GetFirmwareVersionsForConfiguration(this);
            return firmwareVersions.Any(fv => fv.IsStandalone);
        }

        [JsonIgnore]
        public bool IsInitialized => !Equals(Empty);

        [JsonIgnore]
        public bool IsNewCompressorSupported =>
            Equals(new FirmwareConfigurationVersion(20, 1, 1, 11, 0)) || CompareTo(new FirmwareConfigurationVersion(20, 1, 1, 100, 0)) > 0;

        public bool IsCompatibleWith(FirmwareConfigurationVersion otherFirmwareConfigurationVersion)
        {
            // A null argument is rejected by the ThrowIfNull guard.
            otherFirmwareConfigurationVersion.ThrowIfNull(nameof(otherFirmwareConfigurationVersion));

            // FittingCompatibleVersion is ignored here. So 20.1.1.11.0 is compatible with
            // 20.1.1.11.7 but not with 20.1.1.12.0.
            return PlatformID == otherFirmwareConfigurationVersion.PlatformID &&
                   PlatformVersion == otherFirmwareConfigurationVersion.PlatformVersion &&
                   FirmwareID == otherFirmwareConfigurationVersion.FirmwareID &&
                   FittingBreakingVersion == otherFirmwareConfigurationVersion.FittingBreakingVersion;
        }

        /// <summary>
        /// The class defines no == operator, so == and != on this type compare references, not
        /// these five values.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as FirmwareConfigurationVersion);
        }

        public bool Equals(FirmwareConfigurationVersion other)
        {
            if (other is null)
            {
                return false;
            }

            // Same-instance shortcut before the field-by-field comparison.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return FirmwareID == other.FirmwareID && FittingBreakingVersion == other.FittingBreakingVersion &&
                   FittingCompatibleVersion == other.FittingCompatibleVersion && PlatformID == other.PlatformID &&
                   PlatformVersion == other.PlatformVersion;
        }

        public static bool operator <(FirmwareConfigurationVersion left, FirmwareConfigurationVersion right)
        {
            // A null left operand throws NullReferenceException; a null right operand reaches the
            // guard in CompareTo.
            return left.CompareTo(right) < 0;
        }

        public static bool operator >(FirmwareConfigurationVersion left, FirmwareConfigurationVersion right)
        {
            return left.CompareTo(right) > 0;
        }

        public static bool operator <=(FirmwareConfigurationVersion left, FirmwareConfigurationVersion right)
        {
            return left.CompareTo(right) <= 0;
        }

        public static bool operator >=(FirmwareConfigurationVersion left, FirmwareConfigurationVersion right)
        {
            return left.CompareTo(right) >= 0;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-XOR steps wrap without throwing. The hash uses the
            // same five fields as Equals, so equal values always hash alike.
            unchecked
            {
                var hashCode = FirmwareID;
                hashCode = hashCode * 397 ^ FittingBreakingVersion;
                hashCode = hashCode * 397 ^ FittingCompatibleVersion;
                hashCode = hashCode * 397 ^ PlatformID;
                hashCode = hashCode * 397 ^ PlatformVersion;
                return hashCode;
            }
        }

        /// <summary>
        /// Ranks first by the FirmwarePlatform enum rather than PlatformID, then by
        /// PlatformVersion, FirmwareID, FittingBreakingVersion and FittingCompatibleVersion. For
        /// example, 20.1.1.11.0 sorts before 20.1.2.0.0 because FirmwareID 1 is less than 2. Two
        /// different unmapped IDs both map to Unknown, so only the later numbers decide between
        /// them, and CompareTo can return 0 where Equals is false.
        /// </summary>
        public int CompareTo(FirmwareConfigurationVersion other)
        {
            other.ThrowIfNull(nameof(other));

            var result = FirmwarePlatform.CompareTo(other.FirmwarePlatform);
            if (result != 0)
            {
                return result;
            }

            result = PlatformVersion.CompareTo(other.PlatformVersion);
            if (result != 0)
            {
                return result;
            }

            result = FirmwareID.CompareTo(other.FirmwareID);
            if (result != 0)
            {
                return result;
            }

            result = FittingBreakingVersion.CompareTo(other.FittingBreakingVersion);
            if (result != 0)
            {
                return result;
            }

            return FittingCompatibleVersion.CompareTo(other.FittingCompatibleVersion);
        }

        public override string ToString()
        {
            // Uses invariant culture and produces the form that Parse accepts, for example
            // "20.1.1.11.0".
            return
                string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}.{1}.{2}.{3}.{4}", PlatformID, PlatformVersion, FirmwareID, FittingBreakingVersion,
                    FittingCompatibleVersion);
        }

        /// <summary>
        /// Returns a string rendition of the current object, ensuring that each
        /// number segment has at least the <paramref name="minLengthPerDigit"/>.
        /// Example: FirmwareConfigurationVersion v = new FirmwareConfigurationVersion(6, 1, 2, 0, 1);
        /// v.ToStringWithLeadingZeros(3) => "006.001.002.000.001".
        /// </summary>
        /// <returns>Leading zero padded string rendition of current object.</returns>
        public string ToStringWithLeadingZeros(int minLengthPerDigit)
        {
            // Zero or negative widths are refused.
            if (minLengthPerDigit < 1)
            {
                throw new ArgumentException("minLengthPerDigit cannot be less than 1.", nameof(minLengthPerDigit));
            }

            // PadLeft only adds characters and never trims. A segment of 1234 with
            // minLengthPerDigit 3 stays "1234".
            return
                string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}.{1}.{2}.{3}.{4}",
                    PlatformID.ToString(CultureInfo.InvariantCulture).PadLeft(minLengthPerDigit, '0'),
                    PlatformVersion.ToString(CultureInfo.InvariantCulture).PadLeft(minLengthPerDigit, '0'),
                    FirmwareID.ToString(CultureInfo.InvariantCulture).PadLeft(minLengthPerDigit, '0'),
                    FittingBreakingVersion.ToString(CultureInfo.InvariantCulture).PadLeft(minLengthPerDigit, '0'),
                    FittingCompatibleVersion.ToString(CultureInfo.InvariantCulture).PadLeft(minLengthPerDigit, '0'));
        }

        public static FirmwareConfigurationVersion Parse(string value)
        {
            // After the ThrowIfNullOrWhiteSpace guard, the unanchored match takes the first five
            // dot-joined digit runs anywhere in the text. So "v6.1.2.0.1-beta" parses as
            // 6.1.2.0.1, and in "1.2.3.4.5.6" the trailing ".6" is ignored.
            value.ThrowIfNullOrWhiteSpace(nameof(value));

            var match = DotVersionRegex.Match(value);
            if (!match.Success)
            {
                throw new ArgumentException("Invalid version string.", nameof(value));
            }

            return DoParse(match);
        }

        /// <summary>
        /// The group names here must match the names DoParse reads. The pattern has no anchors, so
        /// it can match inside a longer string.
        /// </summary>
        private static Regex DotVersionRegex =>
            _dotVersionRegex ??= new Regex(
                @"(?<PlatformId>(\d)+)\.(?<PlatformVersion>(\d)+)\.(?<FirmwareId>(\d)+)\.(?<FittingBreakingVersion>(\d)+)\.(?<FittingCompatibleVersion>(\d)+)",
                RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// The end is anchored by a letters-only extension, so "x_1_2_3_4.bin.gz" and ".hex2" fail.
        /// PlatformName uses \w, which takes underscores but stops at '/'. In
        /// "/a/fw_Lamarr_1_2_3_4.bin" it therefore captures "fw_Lamarr".
        /// </summary>
        private static Regex UnderscoreVersionRegex =>
            _underscoreVersionRegex ??= new Regex(
                @"(?<PlatformName>(\w)+)_(?<PlatformVersion>(\d)+)_(?<FirmwareId>(\d)+)_(?<FittingBreakingVersion>(\d)+)_(?<FittingCompatibleVersion>(\d)+)\.[a-zA-Z]+$",
                RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static bool TryParse(string value, out FirmwareConfigurationVersion firmwareVersion)
        {
            // Null throws, while empty or non-matching text returns false with a null out value.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            var match = DotVersionRegex.Match(value);
            if (!match.Success)
            {
                firmwareVersion = null;
                return false;
            }

            // A digit run beyond int range makes int.Parse throw OverflowException here, and
            // TryParse does not catch it.
            firmwareVersion = DoParse(match);
            return true;
        }

        /// <summary>
        /// Expects a successful DotVersionRegex match; each group is parsed with invariant culture.
        /// </summary>
        private static FirmwareConfigurationVersion DoParse(Match match)
        {
            var platformId = int.Parse(match.Groups["PlatformId"].Value, CultureInfo.InvariantCulture);
            var platformVersion = int.Parse(match.Groups["PlatformVersion"].Value, CultureInfo.InvariantCulture);
            var firmwareId = int.Parse(match.Groups["FirmwareId"].Value, CultureInfo.InvariantCulture);
            var fittingBreakingVersion = int.Parse(match.Groups["FittingBreakingVersion"].Value, CultureInfo.InvariantCulture);
            var fittingCompatibleVersion = int.Parse(match.Groups["FittingCompatibleVersion"].Value, CultureInfo.InvariantCulture);
            return new FirmwareConfigurationVersion(platformId, platformVersion, firmwareId, fittingBreakingVersion,
                fittingCompatibleVersion);
        }

        /// <summary>
        /// Defines the file path format:
        /// /path/to/files/*PlatformName|PlatformId*_*PlatformVersion*_*FirmwareId*_*FittingBreakingVersion*_*FittingCompatibleVersion*.*extension*
        /// </summary>
        /// <param name="filepath">The file path to read the firmware version info from.</param>
        /// <param name="getPlatformID">Generic way of converting the platform string to an int.</param>
        public static FirmwareConfigurationVersion InferFromFilepath(string filepath, Func<string, int> getPlatformID)
        {
            // Dotted numbers anywhere in the path are tried first, even in a folder name, so
            // "/1.2.3.4.5/Lamarr_6_7_8_9.bin" yields 1.2.3.4.5. The underscore form is the
            // fallback.
            var match = DotVersionRegex.Match(filepath);
            if (!match.Success)
            {
                match = UnderscoreVersionRegex.Match(filepath);
                if (!match.Success)
                {
                    throw new ArgumentException("The file path does not match the structure xx_xx_xx_xx_xx.[extension].",
                        nameof(filepath));
                }

                // getPlatformID is called only in the underscore case, and its result is used
                // unchecked. For "Lamarr_1_2_3_4.bin" it receives "Lamarr", and the other four
                // numbers become 1.2.3.4.
                var platformName = match.Groups["PlatformName"].Value;
                var platformId = getPlatformID(platformName);
                var platformVersion = int.Parse(match.Groups["PlatformVersion"].Value, CultureInfo.InvariantCulture);
                var firmwareId = int.Parse(match.Groups["FirmwareId"].Value, CultureInfo.InvariantCulture);
                var fittingBreakingVersion = int.Parse(match.Groups["FittingBreakingVersion"].Value, CultureInfo.InvariantCulture);
                var fittingCompatibleVersion= int.Parse(match.Groups["FittingCompatibleVersion"].Value, CultureInfo.InvariantCulture);
                return new FirmwareConfigurationVersion(platformId, platformVersion, firmwareId, fittingBreakingVersion,
                    fittingCompatibleVersion);
            }

            return DoParse(match);
        }

        /// <summary>
        /// Replaces the platform name with an integer platform ID.  The rest of the file path spec is defined in
        /// <see cref="InferFromFilepath(string, Func{string, int})"/>.
        /// </summary>
        public static FirmwareConfigurationVersion InferFromFilepath(string filepath)
        {
            // Only the underscore form is accepted here, so a purely dotted path such as
            // "1.2.3.4.5.bin" throws.
            var match = UnderscoreVersionRegex.Match(filepath);
            if (!match.Success)
            {
                throw new ArgumentException("The file path does not match the structure xx_xx_xx_xx_xx.[extension].",
                    nameof(filepath));
            }

            // PlatformName matches word characters, but here it must be digits only.
            // "020_001_001_011_00000.bin" gives 20.1.1.11.0, while "Lamarr" or "fw_20" make
            // int.Parse throw FormatException.
            var platformId = int.Parse(match.Groups["PlatformName"].Value, CultureInfo.InvariantCulture);
            var platformVersion = int.Parse(match.Groups["PlatformVersion"].Value, CultureInfo.InvariantCulture);
            var firmwareId = int.Parse(match.Groups["FirmwareId"].Value, CultureInfo.InvariantCulture);
            var fittingBreakingVersion = int.Parse(match.Groups["FittingBreakingVersion"].Value,
                CultureInfo.InvariantCulture);
            var fittingCompatibleVersion = int.Parse(match.Groups["FittingCompatibleVersion"].Value, CultureInfo.InvariantCulture);
            return new FirmwareConfigurationVersion(platformId, platformVersion, firmwareId, fittingBreakingVersion,
                fittingCompatibleVersion);
        }

        /// <summary>
        /// Converts this object into an Int64 where each segment has a constant number of space.
        /// </summary>
        public long AsInt64()
        {
            // The segment widths are FittingCompatibleVersion 5 digits, FittingBreakingVersion 4,
            // FirmwareID 4 and PlatformVersion 3, with PlatformID above them. For 6.1.2.0.1 the
            // result is 60,010,002,000,000,001. The ranking follows raw PlatformID, and values
            // wider than their slot carry into the next segment.
            return (long)PlatformID * 10_000_000_000_000_000 +
                   (long)PlatformVersion * 10_000_000_000_000 +
                   (long)FirmwareID * 1_000_000_000 +
                   (long)FittingBreakingVersion * 100_000 +
                   (long)FittingCompatibleVersion * 1;
        }
    }

    /// <summary>
    /// Carries the version that triggered it, so handlers can report or inspect it.
    /// </summary>
    [Serializable]
    public class FirmwareConfigurationVersionIsNotSupportedException : Exception
    {
        public FirmwareConfigurationVersion FirmwareConfigurationVersion { get; }

        public FirmwareConfigurationVersionIsNotSupportedException(string message,
            FirmwareConfigurationVersion firmwareConfigurationVersion) : base(message)
        {
            FirmwareConfigurationVersion = firmwareConfigurationVersion;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Stored as dotted text under the property's name, or as null when no version was
            // given.
            info.AddValue(nameof(FirmwareConfigurationVersion), FirmwareConfigurationVersion?.ToString());
        }

        protected FirmwareConfigurationVersionIsNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads back the text written by GetObjectData and parses it; a stored null stays
            // null.
            var versionText = info.GetString(nameof(FirmwareConfigurationVersion));
            FirmwareConfigurationVersion =
                versionText == null ? null : FirmwareConfigurationVersion.Parse(versionText);
        }
    }
}

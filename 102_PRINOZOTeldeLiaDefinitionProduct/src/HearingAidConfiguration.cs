/*
 * Describes one hearing aid configuration as settable properties, filled by the full constructor
 * or left at defaults by the parameterless one. ShellCode and ProductType are derived from Style
 * on each read, and IsEligibleForCros comes from the connectivity flags and the product profile.
 * Equals, GetHashCode and the == and != operators work over the same subset of properties, so
 * those properties must not change while an instance is a key in a hash-based collection. Empty
 * returns a placeholder built through ThreadSafe.LazyInit and held in a static field.
 */
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public class HearingAidConfiguration : IHearingAidConfiguration
    {
        private static HearingAidConfiguration _empty;

        public HearingAidConfiguration(
            int hearingAidConfigurationId,
            CrosDeviceType crosDeviceType,
            Side side,
            string hardwareParameterSetStyle,
            string productProfile,
            Tier tier,
            Style style,
            Matrix matrix,
            string matrixPowerLevel,
            int legacyCircuitFeaturePackageId,
            ConnectivityCapabilities connectivityCapabilities,
            bool isRechargeable,
            int legacyProductFamilyId,
            int legacyDesignGroupId,
            CircuitConfiguration circuitConfiguration,
            AllowedRicReceiverTypes allowedRicReceiverTypes,
            string programReleased,
            int tierSortOrder,
            bool isHearingProtection)
        {
            HearingAidConfigurationId = hearingAidConfigurationId;
            CrosDeviceType = crosDeviceType;
            Side = side;
            // HardwareParameterSetStyle, ProductProfile and ProgramReleased pass through
            // GetInternedReference before being stored. MatrixPowerLevel and all property setters
            // store strings as given.
            HardwareParameterSetStyle = hardwareParameterSetStyle.GetInternedReference();
            ProductProfile = productProfile.GetInternedReference();
            Tier = tier;
            Style = style;
            Matrix = matrix;
            MatrixPowerLevel = matrixPowerLevel;
            LegacyCircuitFeaturePackageId = legacyCircuitFeaturePackageId;
            ConnectivityCapabilities = connectivityCapabilities;
            IsRechargeable = isRechargeable;
            LegacyProductFamilyId = legacyProductFamilyId;
            LegacyDesignGroupId = legacyDesignGroupId;
            CircuitConfiguration = circuitConfiguration;
            AllowedRicReceiverTypes = allowedRicReceiverTypes;
            ProgramReleased = programReleased.GetInternedReference();
            TierSortOrder = tierSortOrder;
            IsHearingProtection = isHearingProtection;
        }

        /// <summary>
        /// Leaves CircuitConfiguration null. ToString and Equals read CircuitConfiguration.Name, so
        /// it must be set before they are called.
        /// </summary>
        public HearingAidConfiguration(){}

        public int HearingAidConfigurationId { get; set; }

        public CrosDeviceType CrosDeviceType { get; set; }

        public Side Side { get; set; }

        public string HardwareParameterSetStyle { get; set; }

        public string ProductProfile { get; set; }

        public Tier Tier { get; set; }

        public Style Style { get; set; }

        public Matrix Matrix { get; set; }

        public string MatrixPowerLevel { get; set; }

        public int LegacyCircuitFeaturePackageId { get; set; }

        /// <summary>
        /// Both derived properties are recomputed from Style on every read, so setting Style
        /// changes them.
        /// </summary>
        public ShellCode ShellCode => Style.ToShellCode();

        public ProductType ProductType => Style.ToProductType();

        public ConnectivityCapabilities ConnectivityCapabilities { get; set; }

        public bool IsRechargeable { get; set; }

        public int LegacyProductFamilyId { get; set; }

        public int LegacyDesignGroupId { get; set; }

        public CircuitConfiguration CircuitConfiguration { get; set; }

        /// <summary>
        /// True when the connectivity flags include every bit of EarToEarAudioStreaming, or when
        /// ProductProfile is exactly "SnapFit 2.0" by case-sensitive ordinal comparison.
        /// </summary>
        public bool IsEligibleForCros => ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.EarToEarAudioStreaming) || ProductProfile == "SnapFit 2.0";

        public AllowedRicReceiverTypes AllowedRicReceiverTypes { get; set; }

        public string ProgramReleased { get; set; }

        public int TierSortOrder { get; set; }

        public bool IsHearingProtection { get; set; }

        public static HearingAidConfiguration Empty
        {
            get
            {
                // The placeholder has zero ids, Unknown side and style, a null
                // HardwareParameterSetStyle, empty strings elsewhere, Tier.Flagship, a new Matrix
                // and CircuitConfiguration.NoFeatures.
                return ThreadSafe.LazyInit(ref _empty,
                    () => new HearingAidConfiguration(0, CrosDeviceType.None, Side.Unknown, null, "", Tier.Flagship, Style.Unknown, new Matrix(), "", 0, 0, false, 0, 0, CircuitConfiguration.NoFeatures, AllowedRicReceiverTypes.None, "", 0, false));
            }
        }

        public override string ToString()
        {
            // Invariant culture fixes number formatting. Style and the circuit name print with
            // their integer values in parentheses, MatrixPowerLevel follows Matrix in parentheses,
            // LegacyProductFamilyId prints as a ProductFamily name followed by the raw id, and a
            // null HardwareParameterSetStyle prints as "null".
            return string.Format(CultureInfo.InvariantCulture,
                "HearingAidConfigurationId={0}, Cros={1}, Profile={2}, {3}, {4}({5}), {6}({7}), {8}({9}), ProdFam={10}({11}), Side={12}, HardwareParameterSetStyle={13}",
                HearingAidConfigurationId,
                CrosDeviceType,
                ProductProfile,
                Tier,
                Style, (int)Style,
                Matrix, MatrixPowerLevel,
                CircuitConfiguration.Name, (int)CircuitConfiguration.Name,
                (ProductFamily)LegacyProductFamilyId, LegacyProductFamilyId,
                Side.ToString(),
                HardwareParameterSetStyle ?? "null");
        }

        protected bool Equals(HearingAidConfiguration other)
        {
            // Side, HardwareParameterSetStyle, MatrixPowerLevel, AllowedRicReceiverTypes,
            // ProgramReleased, TierSortOrder and IsHearingProtection are not compared, so
            // configurations differing only in those are equal. The circuit is compared by Name
            // only, and Matrix through static object.Equals.
            return
                HearingAidConfigurationId == other.HearingAidConfigurationId
                && CrosDeviceType == other.CrosDeviceType
                && ProductProfile == other.ProductProfile
                && Tier == other.Tier
                && Style == other.Style
                && Equals(Matrix, other.Matrix)
                && LegacyCircuitFeaturePackageId == other.LegacyCircuitFeaturePackageId
                && ShellCode == other.ShellCode
                && ProductType == other.ProductType
                && ConnectivityCapabilities == other.ConnectivityCapabilities
                && IsRechargeable == other.IsRechargeable
                && LegacyProductFamilyId == other.LegacyProductFamilyId
                && LegacyDesignGroupId == other.LegacyDesignGroupId
                && CircuitConfiguration.Name == other.CircuitConfiguration.Name;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact runtime types must match, so an instance never equals an object of a
            // derived type.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((HearingAidConfiguration)obj);
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                // Hashes the same properties Equals compares, folding each in by multiplying by
                // 397 and XORing; null references contribute 0.
                int hashCode = HearingAidConfigurationId;
                hashCode = (hashCode*397) ^ (int)CrosDeviceType;
                hashCode = (hashCode*397) ^ (ProductProfile != null ? ProductProfile.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Tier != null ? Tier.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (int)Style;
                hashCode = (hashCode*397) ^ (Matrix != null ? Matrix.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ LegacyCircuitFeaturePackageId;
                hashCode = (hashCode*397) ^ (int)ShellCode;
                hashCode = (hashCode*397) ^ (int)ProductType;
                hashCode = (hashCode*397) ^ (int)ConnectivityCapabilities;
                hashCode = (hashCode*397) ^ IsRechargeable.GetHashCode();
                hashCode = (hashCode*397) ^ LegacyProductFamilyId;
                hashCode = (hashCode*397) ^ LegacyDesignGroupId;
                hashCode = (hashCode*397) ^ (CircuitConfiguration != null ? CircuitConfiguration.Name.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(HearingAidConfiguration left, HearingAidConfiguration right)
        {
            // Static object.Equals returns true for two nulls, false when only one side is null,
            // and otherwise calls the overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(HearingAidConfiguration left, HearingAidConfiguration right)
        {
            return !Equals(left, right);
        }
    }
}

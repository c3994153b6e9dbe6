/*
 * Flat row describing one hearing aid configuration. HearingAidConfigurationFactory casts its
 * integer ids to enums and builds the domain configuration from them.
 */
namespace PRINOZO.TeldeLia.DataAccess
{
    public record HearingAidConfigurationDataResult
    {
        public int HearingAidConfigurationId { get; set; }
        public string ProductProfile { get; set; }
        /// <summary>
        /// Initialized so Tier is not null when the source never sets it, because the factory
        /// passes it straight to new Tier.
        /// </summary>
        public string Tier { get; set; } = "";
        public int StyleId { get; set; }
        public int MatrixOutput { get; set; }
        public int MatrixGain { get; set; }
        public string MatrixPowerLevel { get; set; }
        public int LegacyCircuitFeaturePackageId { get; set; }
        public int ConnectivityCapabilitiesId { get; set; }
        public bool IsRechargeable { get; set; }
        public int LegacyProductFamilyId { get; set; }
        public int LegacyDesignGroupId { get; set; }
        /// <summary>
        /// A value of 20 or more makes the factory validate the full key before it builds the
        /// configuration.
        /// </summary>
        public int FirmwareConfigurationFirstDigit { get; set; }
        public string HardwareParameterSetStyle { get; set; }
        /// <summary>
        /// Must be a defined CircuitConfigurationName value, or the factory throws
        /// NotImplementedException.
        /// </summary>
        public int CircuitConfigurationPermanentId { get; set; }
        public int CircuitConfigurationPhysicalVolumeControlId { get; set; }
        public int CircuitConfigurationSwitchId { get; set; }
        public bool CircuitConfigurationIsDirectional { get; set; }
        public bool CircuitConfigurationHasTelecoil { get; set; }
        public bool CircuitConfigurationHasGmr { get; set; }
        public int AllowedRicReceiverTypes { get; set; }
        public string ProgramReleased { get; set; }
        public int TierSortOrder { get; set; }
        public bool IsHearingProtection { get; set; }
        public int CircuitConfigurationExtendedProperties { get; set; }
    }
}

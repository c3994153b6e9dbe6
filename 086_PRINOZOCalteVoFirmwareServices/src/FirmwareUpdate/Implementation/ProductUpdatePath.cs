/*
 * Holds a firmware update path between a source and a target marketed version, with an urgency and
 * a label key, and classifies what kind of change the path makes. The Type getter works out flags
 * from the two versions and their hearing aid configurations on first read, then keeps them in a
 * private field.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.UpdatePaths;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation
{
    /// <summary>
    /// Describes an update path between two versions of firmware
    /// </summary>
    public class ProductUpdatePath : IProductUpdatePath
    {
        /// <summary>
        /// Backing store for Type, where None means not yet worked out, so a path whose result is
        /// None is worked out again on every read.
        /// </summary>
        private UpdateTypes _type;

        public ProductUpdatePath(UpdateUrgency urgency, string labelStringKey, MarketedFirmwareVersion sourceVersion, MarketedFirmwareVersion targetVersion)
        {
            Urgency = urgency;
            SourceMarketedVersion = sourceVersion.ThrowIfNull(nameof(sourceVersion));
            TargetMarketedVersion = targetVersion.ThrowIfNull(nameof(targetVersion));
            LabelStringKey = labelStringKey.ThrowIfNullOrWhiteSpace(nameof(labelStringKey));
        }

        public UpdateTypes Type => _type == UpdateTypes.None ? _type = GetUpdateType() : _type;

        public UpdateUrgency Urgency { get; }

        public string LabelStringKey { get; }

        public MarketedFirmwareVersion SourceMarketedVersion { get; }

        public MarketedFirmwareVersion TargetMarketedVersion { get; }

        private UpdateTypes GetUpdateType()
        {
            UpdateTypes updateType = UpdateTypes.None;

            var sourceVersion = SourceMarketedVersion.Version;
            var targetVersion = TargetMarketedVersion.Version;

            var sourceConfig = SourceMarketedVersion.MarketedHearingAidConfiguration;
            var targetConfig = TargetMarketedVersion.MarketedHearingAidConfiguration;

            // Firmware is set only when both versions are present and differ, so a null version
            // adds nothing.
            if(sourceVersion != null && targetVersion != null && !sourceVersion.Equals(targetVersion))
                updateType |= UpdateTypes.Firmware;

            // Without both configurations, only the Firmware flag can be returned.
            if (sourceConfig == null || targetConfig == null)
                return updateType;

            // A product family change outranks a tier change, so when the families differ, Tier is
            // not set even if the tiers also differ.
            if (sourceConfig.LegacyProductFamilyId != targetConfig.LegacyProductFamilyId)
                updateType |= UpdateTypes.Product;
            else if (sourceConfig.Tier != targetConfig.Tier)
                updateType |= UpdateTypes.Tier;

            return updateType;
        }
    }
}

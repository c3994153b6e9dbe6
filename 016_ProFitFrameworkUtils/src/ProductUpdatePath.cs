using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace ProFit.Framework.Utils
{
    /// <summary>
    /// Describes an update from one marketed firmware version to another, with its type worked out
    /// lazily from the two versions.
    /// </summary>
    public class ProductUpdatePath : IProductUpdatePath
    {
        private UpdateTypes _type;

        public ProductUpdatePath(
            UpdateUrgency urgency,
            string labelStringKey,
            MarketedFirmwareVersion sourceVersion,
            MarketedFirmwareVersion targetVersion)
        {
            Urgency = urgency;
            // Both versions and a non-blank label key are required at construction, so
            // GetUpdateType can rely on the version objects being present.
            SourceMarketedVersion = sourceVersion.ThrowIfNull(nameof(sourceVersion));
            TargetMarketedVersion = targetVersion.ThrowIfNull(nameof(targetVersion));
            LabelStringKey = labelStringKey.ThrowIfNullOrWhiteSpace(nameof(labelStringKey));
        }

        public UpdateTypes Type
        {
            get
            {
                // None marks "not yet computed". If the computed type is itself None, it is not
                // cached and is recomputed on every read.
                if (_type == UpdateTypes.None)
                {
                    _type = GetUpdateType();
                }

                return _type;
            }
        }

        public UpdateUrgency Urgency { get; }

        public string LabelStringKey { get; }

        public MarketedFirmwareVersion SourceMarketedVersion { get; }

        public MarketedFirmwareVersion TargetMarketedVersion { get; }

        /// <summary>
        /// Builds a flag set. Firmware can combine with either Product or Tier, but Product and
        /// Tier never appear together.
        /// </summary>
        private UpdateTypes GetUpdateType()
        {
            UpdateTypes type = UpdateTypes.None;

            FirmwareVersion currentFirmwareVersion = SourceMarketedVersion.Version;
            FirmwareVersion updateFirmwareVersion = TargetMarketedVersion.Version;

            IMarketedHearingAidConfiguration? currentConfiguration = SourceMarketedVersion.MarketedHearingAidConfiguration;
            IMarketedHearingAidConfiguration? updateConfiguration = TargetMarketedVersion.MarketedHearingAidConfiguration;

            //If we don't have an available firmware version, then we have our defaults (i.e. UpdateType.None)
            if ((currentFirmwareVersion != null) && (updateFirmwareVersion != null)
                                                 && !currentFirmwareVersion.Equals(updateFirmwareVersion))
            {
                // Firmware is flagged only when both version numbers exist and differ. A missing
                // version never counts as a change.
                type |= UpdateTypes.Firmware;
            }

            //If the current and available configuration's aren't available, we're done
            if ((currentConfiguration == null) || (updateConfiguration == null))
            {
                return type;
            }

            //Check Product - A product change constitutes a tier change so we need to let this flow through before tier
            if (currentConfiguration.LegacyProductFamilyId != updateConfiguration.LegacyProductFamilyId)
            {
                // A family change implies a tier change, so Tier is deliberately left unset in
                // this case.
                type |= UpdateTypes.Product;
            }
            //Check tier -- we've already determined its not the same product so
            //same tier means a different performance level or a family change.
            else if (currentConfiguration.Tier != updateConfiguration.Tier)
            {
                type |= UpdateTypes.Tier;
            }

            return type;
        }

    }
}

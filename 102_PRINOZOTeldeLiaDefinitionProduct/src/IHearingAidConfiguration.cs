/*
 * Describes one hearing-aid configuration. It repeats the four identifying members of
 * IHearingAidConfigurationKey without inheriting that interface, then adds product attributes such
 * as tier, style, matrix, shell code, product type, circuit configuration and legacy ids.
 * ConnectivityCapabilities is a flags value, so one configuration can report several capabilities
 * at once, and callers should test for them by mask.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public interface IHearingAidConfiguration
    {
        int HearingAidConfigurationId { get; }
        CrosDeviceType CrosDeviceType { get; }
        Side Side { get; }
        string HardwareParameterSetStyle { get; }
        
        string ProductProfile { get; }
        Tier Tier { get; }
        Style Style { get; }

        Matrix Matrix { get; }

        string MatrixPowerLevel { get; }

        int LegacyCircuitFeaturePackageId { get; }

        ShellCode ShellCode { get; }


        ProductType ProductType { get; }

        ConnectivityCapabilities ConnectivityCapabilities { get; }

        bool IsRechargeable { get; }

        int LegacyProductFamilyId { get; }

        int LegacyDesignGroupId { get; }

        CircuitConfiguration CircuitConfiguration { get; }

        bool IsEligibleForCros { get; }

        AllowedRicReceiverTypes AllowedRicReceiverTypes { get; }

        string ProgramReleased { get; }

        int TierSortOrder { get; }

        bool IsHearingProtection { get; }
    }
}

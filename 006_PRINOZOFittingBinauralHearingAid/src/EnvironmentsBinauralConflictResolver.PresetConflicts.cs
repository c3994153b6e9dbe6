using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    /// <summary>
    /// The other half of the resolver: how one preset of the slave takes the master's environment.
    /// </summary>
    public partial class EnvironmentsBinauralConflictResolver
    {
        /// <summary>
        /// Copies the master's environment into the slave's preset where the two cannot coexist. A
        /// telephone environment the slave does not offer becomes the first default telephone
        /// environment the slave offers; any other environment the slave does not offer is left.
        /// </summary>
        private static void ResolvePresetConflicts(int presetIndex, IVirtualHearingAid masterAid, IVirtualHearingAid slaveAid)
        {
            if (!HasEnvironmentPreset(masterAid, presetIndex) || !HasEnvironmentPreset(slaveAid, presetIndex))
            {
                return;
            }

            IAdjustment<EnvironmentName> masterEnvironment = Environment(presetIndex, masterAid);
            IAdjustment<EnvironmentName> slaveEnvironment = Environment(presetIndex, slaveAid);
            if (masterEnvironment == null || slaveEnvironment == null || masterEnvironment.Position == slaveEnvironment.Position
                || !EnvironmentsAreToBeResolved(masterEnvironment, slaveEnvironment, masterAid, slaveAid, presetIndex))
            {
                return;
            }

            EnvironmentName newEnvironment = masterEnvironment.Position;
            if (!IsEnvironmentOffered(slaveEnvironment, newEnvironment) && _defaultTelephoneEnvironmentNames.Contains(newEnvironment))
            {
                newEnvironment = _defaultTelephoneEnvironmentNames.FirstOrDefault(name => IsEnvironmentOffered(slaveEnvironment, name)) ?? newEnvironment;
            }

            slaveEnvironment.TrySetPosition(newEnvironment);
        }

        private static bool HasEnvironmentPreset(IVirtualHearingAid aid, int presetIndex)
        {
            return aid.GetComponent<IEnvironmentsFeature>()?.FeaturePresets.PresetIndexes.Contains(presetIndex) == true;
        }

        private static bool IsEnvironmentOffered(IAdjustment<EnvironmentName> environment, EnvironmentName environmentName)
        {
            return environment.PositionMap.TryGetPositionItem(environmentName, out var positionItem) && positionItem.Enabled;
        }
    }
}

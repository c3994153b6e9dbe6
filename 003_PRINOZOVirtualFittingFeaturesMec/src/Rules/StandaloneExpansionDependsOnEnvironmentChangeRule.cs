using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.PatientInfo;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    /// <summary>
    /// Sets the standalone expansion (the expansion feature's own adjustment) from the preset's
    /// environment, as <see cref="SSIExpansionDependsOnEnvironmentRule"/> does for the Meco preset's
    /// expansion: telecoil environments 4 (TelecoilLoop 2 unless the maximum is set for it),
    /// Theatre 0, Music 3, every other environment the Star Normal preset's expansion. A position
    /// the map lacks becomes the largest enabled one (except Theatre's 0).
    /// The patient information and platform flag are taken as the caller hands them; no rule here says
    /// how they change the choice.
    /// </summary>
    public class StandaloneExpansionDependsOnEnvironmentChangeRule : IAdjustmentPositionDependencyRule<EnvironmentName, int>
    {
        private readonly IEnvironmentsFeature _environmentsFeature;
        private readonly IExpansionFeature _expansionFeature;
        private readonly bool _setMaxForTelecoilLoop;

        public StandaloneExpansionDependsOnEnvironmentChangeRule(IEnvironmentsFeature environmentsFeature, IExpansionFeature expansionFeature,
            IPatientInformationFeature patientInformationFeature, bool setMaxForTelecoilLoop, bool isPiccolo)
        {
            _environmentsFeature = environmentsFeature.ThrowIfNull(nameof(environmentsFeature));
            _expansionFeature = expansionFeature.ThrowIfNull(nameof(expansionFeature));
            _setMaxForTelecoilLoop = setMaxForTelecoilLoop;
        }

        public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            var environment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment)).Position;
            var expansion = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            if (environment == EnvironmentName.Theatre)
            {
                expansion.Position = 0;
                return;
            }

            int wanted;
            if (environment.IsTelecoilEnvironment)
            {
                wanted = !environment.Equals(EnvironmentName.TelecoilLoop) || _setMaxForTelecoilLoop ? 4 : 2;
            }
            else
            {
                wanted = environment.Equals(EnvironmentName.Music)
                    ? 3
                    : _expansionFeature.FeaturePresets[_environmentsFeature.GetStarNormalPresetIndex()].Expansion.Position;
            }

            expansion.Position = expansion.PositionMap.ContainsPosition(wanted) ? wanted : expansion.PositionMap.FindMaxEnabledPosition();
        }
    }
}

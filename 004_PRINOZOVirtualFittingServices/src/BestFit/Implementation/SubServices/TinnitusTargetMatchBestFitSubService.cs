/*
 * Matches tinnitus bands for one preset from the audiogram through the tinnitus target match
 * service, ordered after the directionality and feedback sub-service; target, age group, side
 * context and preferences are not read.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.TargetMatch;
using System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    public class TinnitusTargetMatchBestFitSubService : BestFitSubServiceBase
    {
        [NeedsDependency]
        private readonly ITinnitusTargetMatchService _tinnitusTargetMatchService;

        public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            _tinnitusTargetMatchService.MatchTinnitusBandsUsingAudiogram(presetIndex);
        }

        public override IReadOnlyList<Type> NeedsToRunAfter => new List<Type> { typeof(DirectionalityAndFeedbackBestFitSubService) };
    }
}

/*
 * Builds an expert assistant for a virtual hearing aid created with no features and no initial
 * parameter values, and checks what it offers. Every complaint's actions are gathered without
 * duplicates. For such an aid they are advice only, none of them applies a change, and the
 * callback given to the service must never run. Setting the Feedback complaint filter is then
 * expected to leave no category included.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.App.HearingAid.Services.ExpertAssistant;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using ProFit.Tests.Features;
using ProFit.Tests.HearingAid;
using Xunit;

namespace ProFit.Tests.ExpertAssistant
{
    /// <summary>
    /// The expert assistant as the fitting view makes it for each side: <see cref="ExpertAssistantService"/> discovers
    /// its action, complaint and category factories for a virtual hearing aid.
    /// </summary>
    public class ExpertAssistantTests
    {
        [Fact]
        public void AidWithoutFeaturesIsOfferedOnlyAdviceAndAFilterHidesComplaintsThatNameNone()
        {
            var wiring = new FeatureWiring();
            var aid = VirtualHearingAidTests.CreateAid(wiring,
                VirtualHearingAidTests.CreationData(wiring, new Dictionary<string, FeatureData>(), new EmptyInitialParameterValueProvider()));

            var service = new ExpertAssistantService(aid, _ => Assert.Fail("no action of this aid calls back"));

            var actions = service.Complaints.SelectMany(c => c.Actions).Distinct().ToList();
            Assert.Contains(actions, a => a is ConsiderListeningCheckAction);
            Assert.All(actions, a => Assert.False(a.CanApply));
            // An action that cannot apply still returns a result from Apply, keyed by the
            // service's non-automated message.
            Assert.All(actions, a => Assert.Equal(ExpertAssistantService.NonAutomatedActionResultStringKey, a.Apply(0).MessageStringKey));
            Assert.DoesNotContain(actions, a => a is IncreaseOverallGainAction || a is InitializeFeedbackCancellationAction);
            // The All category is found by its string key and must hold every complaint.
            var all = service.Categories.Single(c => c.NameStringKey == DORMEREX2StringKeys.All.ToString());
            Assert.Equal(service.Complaints.Count, all.Complaints.Count);

            service.ComplaintFilter = ExpertAssistantComplaintFilter.Feedback;

            // No complaint of this aid matches the feedback filter, so no category stays included.
            Assert.DoesNotContain(service.Categories, c => c.Include);
        }
    }
}

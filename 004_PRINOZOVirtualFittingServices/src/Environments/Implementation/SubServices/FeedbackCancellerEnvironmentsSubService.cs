/*
 * On an environment change, tells the target preset's feedback cancellation to update its mode. It
 * ignores the star-normal index and both flags, so it runs even when position changes are
 * disallowed.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices
{
	public class FeedbackCancellerEnvironmentsSubService : EnvironmentsSubServiceBase
	{
		[NeedsDependency]
		private readonly IFeedbackCancellationFeature _feedbackCancellerInitializationFeature;

		public override void ApplyEnvironmentChanges(int targetPresetIndex, int starNormalPresetIndex, bool targetMatchOnly = false, bool allowPositionChanges = true)
		{
			_feedbackCancellerInitializationFeature.FeaturePresets[targetPresetIndex].UpdateFeedbackCancellationMode();
		}
	}
}

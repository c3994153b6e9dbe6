/*
 * Base for the environment sub-services. It holds this side's environments feature and an optional
 * other-side one, and it exposes the environment adjustment of a preset. Subclasses implement
 * ApplyEnvironmentChanges and may declare run ordering through NeedsToRunAfter.
 */
using System;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Binaural.Framework;

namespace PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices
{
	public abstract class EnvironmentsSubServiceBase : IEnvironmentsSubService, ISortableByType
	{
		[NeedsDependency]
		private readonly IEnvironmentsFeature _environmentsFeature;

		[NeedsBinauralDependency(Required = false)]
		private readonly IEnvironmentsFeature _otherSideEnvironmentsFeature;

		public abstract void ApplyEnvironmentChanges(int targetPresetIndex, int starNormalPresetIndex, bool targetMatchOnly = false, bool allowPositionChanges = true);
		public virtual bool ApplyChangesOnTargetMatch => false;
		public virtual IReadOnlyList<Type> NeedsToRunAfter => null;

		internal IAdjustment<EnvironmentName> GetEnvironmentAdjustment(int presetIndex, bool getThisSide = true)
		{
			// This side is read without null checks, whereas the other side propagates null when
			// there is no partner.
			if (getThisSide)
				return _environmentsFeature.FeaturePresets[presetIndex].Environment;

			return _otherSideEnvironmentsFeature?.FeaturePresets[presetIndex]?.Environment;
		}
	}
}

/*
 * Re-runs three compression-constraint rules among soft, moderate and loud gain adjustments, but
 * only while positions are being deserialized; live changes return at once. It also does nothing
 * when the dedicated-music callback returns true and the environment is Music. The
 * changingAdjustment and affectedAdjustment arguments are ignored. The stored adjustments and the
 * inner rules are used instead, and the same event args are handed to each inner rule, so the
 * inner rules see the deserializing change too. The call order is fixed: moderate from soft, soft
 * from moderate, then loud from moderate.
 */
#region Imported Namespaces

using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

#endregion

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
	public class GainsDeserializationCompressionConstraintRule
		: IAdjustmentPositionDependencyRule<int, int>
	{
		private readonly IAdjustment<int> _softAdjustment;
		private readonly IAdjustment<int> _moderateAdjustment;
		private readonly IAdjustment<int> _loudAdjustment;
		private readonly IAdjustmentPositionDependencyRule<int, int> _softDependsOnModerateRule;
		private readonly IAdjustmentPositionDependencyRule<int, int> _moderateDependsOnSoftRule;
		private readonly IAdjustmentPositionDependencyRule<int, int> _loudDependsOnModerateRule;
		private readonly Func<bool> _isDedicatedMusic;
		private readonly Func<EnvironmentName> _environmentFunc;

		/// <summary>
		/// The three adjustments and three rules are required (ThrowIfNull). The two callbacks are
		/// stored unchecked, and they are invoked once Apply reaches a deserializing change.
		/// </summary>
		public GainsDeserializationCompressionConstraintRule(
			IAdjustment<int> softAdjustment,
			IAdjustment<int> moderateAdjustment,
			IAdjustment<int> loudAdjustment,
			IAdjustmentPositionDependencyRule<int, int> softDependsOnModerateRule,
			IAdjustmentPositionDependencyRule<int, int> moderateDependsOnSoftRule,
			IAdjustmentPositionDependencyRule<int, int> loudDependsOnModerateRule,
			Func<bool> isDedicatedMusic,
			Func<EnvironmentName> environmentFunc)
		{
			_softAdjustment = softAdjustment.ThrowIfNull(nameof(softAdjustment));
			_moderateAdjustment = moderateAdjustment.ThrowIfNull(nameof(moderateAdjustment));
			_loudAdjustment = loudAdjustment.ThrowIfNull(nameof(loudAdjustment));
			_softDependsOnModerateRule = softDependsOnModerateRule.ThrowIfNull(nameof(softDependsOnModerateRule));
			_moderateDependsOnSoftRule = moderateDependsOnSoftRule.ThrowIfNull(nameof(moderateDependsOnSoftRule));
			_loudDependsOnModerateRule = loudDependsOnModerateRule.ThrowIfNull(nameof(loudDependsOnModerateRule));
			_isDedicatedMusic = isDedicatedMusic;
			_environmentFunc = environmentFunc;
		}

		public void Apply(
			IReadOnlyAdjustment<int> changingAdjustment,
			PositionChangedEventArgs<int> positionChangeInfo,
			IAdjustment<int> affectedAdjustment)
		{
			if (!positionChangeInfo.IsDeserializing)
			{
				return;
			}

			// Short-circuit: the environment callback is only called when the dedicated-music
			// callback returns true.
			if (_isDedicatedMusic.Invoke() && _environmentFunc.Invoke() == EnvironmentName.Music)
			{
				return;
			}

			// Moderate is first limited by soft, then soft is re-limited by that moderate, and
			// loud is limited last. Loud therefore sees moderate after both soft passes have run.
			_moderateDependsOnSoftRule.Apply(_softAdjustment, positionChangeInfo, _moderateAdjustment);
			_softDependsOnModerateRule.Apply(_moderateAdjustment, positionChangeInfo, _softAdjustment);
			_loudDependsOnModerateRule.Apply(_moderateAdjustment, positionChangeInfo, _loudAdjustment);
		}
	}
}

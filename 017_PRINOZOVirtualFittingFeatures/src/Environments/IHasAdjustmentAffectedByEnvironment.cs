using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Environments
{
	/// <summary>
	/// Implemented by presets whose adjustments must follow an environment change. The initial step
	/// runs before the final step.
	/// </summary>
	public interface IHasAdjustmentAffectedByEnvironment : IHasPresetIndex
	{
		/// <summary>
		/// This should be executed as soon as possible after the environment is changed.
		/// The call should not be blocking, IE thread continuation should not wait for anything
		/// to finish. If an operation is necessitating to be non-async, then there needs to be
		/// a major refactor.
		/// </summary>
		/// <param name="isEnvironmentChangeToDedicatedMusic">True if the environment, as it's being changed, will be switched to the
		/// Dedicated Music environment. This is important because it sets the Flat Setting, which results
		/// in actual flat (pre-adjust) gains. Otherwise, we need to simulate flat gains as closely as
		/// possible with the other environments.</param>
		/// <param name="useTargetOffsetsOnly">If true, then the environment should use changes with the prime environment offsets
		/// rather than recalcuating the gains presumably. This is to reduce loop lag when switching environments.</param>
		void ApplyInitialEnvironmentAdjustmentChange(bool isEnvironmentChangeToDedicatedMusic, bool useTargetOffsetsOnly);

		/// <summary>
		/// This should be executed right after the ApplyInitialEnvironmentAdjustmentChange should finish. This is
		/// executed asynchronously from this object, low priority announcement. EAInstrument is
		/// really the only BP that needs this, because the adjustments are happening from the event
		/// listeners with EAInstrument, and there is no way to track the finishing of the full model
		/// calculation, because this is an adjustment service. Also, because of priority, the write
		/// loop thread may let the adjustments into the semaphore tracker for the environment
		/// before the ApplyInitialEnvironmentAdjustmentChange executes, which wouldn't fail, but
		/// uses the semaphore incorrectly.
		///
		/// </summary>
		/// <param name="useTargetOffsetsOnly">If true, then the environment should use changes with the prime environment offsets
		/// rather than recalcuating the gains presumably. This is to reduce loop lag when switching environments.</param>
		void ApplyFinalEnvironmentAdjustmentChange(
			PositionChangedEventArgs<EnvironmentName> positionChangedEventArgs,
			bool useTargetOffsetsOnly);
	}
}

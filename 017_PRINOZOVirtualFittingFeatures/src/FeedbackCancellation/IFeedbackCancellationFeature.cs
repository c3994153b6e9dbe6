using PRINOZO.VirtualFitting.Features.Framework;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation
{
	public enum FeedbackCancellerInitializationState
	{
		/// <summary>
		/// Attempted means initialization ran but did not complete, so the curves below may not be
		/// valid.
		/// </summary>
		NotInitialized,
		Attempted,
		Initialized,

		// The initialization service's and swap fit's (054) spellings: Uninitialized and Complete read as the declared states; a
		//  failed and a partly run initialization are one that ran and did not complete (Attempted).
		Uninitialized = NotInitialized,
		Complete = Initialized,
		Failed = Attempted,
		PartlyInitialized = Attempted,

		// 065: the session notes' three states are the declared three (captured is initialized, capturing the attempted one
		//  between); the simulation's measured feedback is initialized, its calculated (not measured) one attempted
		NotCaptured = NotInitialized,
		Captured = Initialized,
		Capturing = Attempted,
		InitialMeasurements = Initialized,
		InitialCalculations = Attempted,

		// 096 Reports: the reports' spellings of the states above
		Completed = Complete,
		InitializationFailed = Failed,

		// 042 StartFittingStateMachine: a successful initialization is the declared Initialized
		InitializationSuccessful = Initialized,
	}

	/// <summary>
	/// Definition of the parameters used in the Feedback Cancellation feature.
	/// </summary>
	public interface IFeedbackCancellationFeature : IFeature, IHasFeaturePresets<IFeedbackCancellationFeaturePreset>
	{
		FeedbackCancellerInitializationState FeedbackCancellerInitializationState { get; }

		/// <summary>
		/// Raised when FeedbackCancellerInitializationState moves between states.
		/// </summary>
		event System.EventHandler FeedbackCancellationInitializationStateChanged;

		/// <summary>
		/// Maximum stable digital gain curves, one for each microphone mode with the canceller off
		/// or on.
		/// </summary>
		IReadOnlyList<double> OmniOffMaxStableDigitalGainCurve { get; }
		IReadOnlyList<double> OmniOnMaxStableDigitalGainCurve { get; }

		IReadOnlyList<double> DirOffMaxStableDigitalGainCurve { get; }
		IReadOnlyList<double> DirOnMaxStableDigitalGainCurve { get; }

		/// <summary>
		/// High-frequency directional curves, apart from the normal directional pair.
		/// </summary>
		IReadOnlyList<double> DirOffHighFrequencyMaxStableDigitalGainCurve { get; }
		IReadOnlyList<double> DirOnHighFrequencyMaxStableDigitalGainCurve { get; }
	}
}

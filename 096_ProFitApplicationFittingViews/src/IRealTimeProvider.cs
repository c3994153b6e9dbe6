/*
 * Gathers the real-time features a fitting view uses behind one contract, grouped by prefix. The
 * groups cover capture snapshots and capture over time, queries about the current view, the
 * mediator's presentation and running state with start and stop, and the display manager's styles
 * and options. Each group pairs its state with EventHandler events so callers know when to read it
 * again.
 */
using System;
using System.Collections.Generic;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Application.FittingViews.RealTime;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews
{
	public interface IRealTimeProvider
	{
		#region CaptureManager

		// Accessor
		RealTimeCaptureManager CaptureManager_GetCaptureManager();

		// methods
		void CaptureManager_CaptureSnapshot();
		void CaptureManager_ToggleRealTimeCaptureOverTime();

		// events
		event EventHandler CaptureManager_CaptureOverTimeActiveChanged;
		event EventHandler CaptureManager_CaptureCompositeBulkReplacementCompleted;

		#endregion

		#region View
		
		bool IsCurrentViewSoundView();
		bool CurrentViewSupportsSpeechMappingMenu { get; }
		bool CurrentViewSupportsSpeechMapping { get; }

		#endregion

		#region Mediator

		// properties
		bool Mediator_IsRealTimePresentationAvailable { get; }
		bool Mediator_IsRealTimeViewPresented { get; }
		/// <summary>
		/// The setter paired with the read-only Mediator_IsRealTimeViewPresented property;
		/// Mediator_RealTimeViewPresentedChanged is the related event.
		/// </summary>
		void Mediator_SetRealTimeViewPresented(bool isPresented);
		bool Mediator_RealTimeIsRunning { get; }
		FittingSide Mediator_RealTimeRunningSide { get; }
		FittingSide Mediator_IsRealTimeIgnoredSide { get; }
		bool Mediator_IsRealTimeRequested { get; }
		void StartRealTimeData();
		void StopRealTimeData();

		// events
		event EventHandler Mediator_RealTimeViewPresentedChanged;
		event EventHandler Mediator_RealTimePresentationAvailableChanged;
		event EventHandler Mediator_RealTimePresentationRulesChanged;
		event EventHandler Mediator_RealTimeRunningChanged;

		#endregion

		#region DisplayManager

		/// <summary>
		/// Reports display styles through the callback as int and string pairs instead of returning
		/// a collection.
		/// </summary>
		void EnumerateDisplayStyles(Action<int, string> callback);
		void DisplayManager_FreeDisplayOptions();

		int DisplayManager_DisplayStyle { get; set; }
		IEnumerable<DisplayOptionInfo> DisplayManager_GetDisplayOptions();

		event EventHandler DisplayManager_SoundViewDisplayStyleChanged;
		event EventHandler DisplayManager_SoundViewDisplayOptionsChanged;
		#endregion
	}
}

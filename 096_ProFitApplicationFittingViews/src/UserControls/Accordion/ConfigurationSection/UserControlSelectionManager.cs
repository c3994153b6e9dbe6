using System;
using System.Collections.Generic;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF.InputTracker;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;

namespace ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection
{
	/// <summary>
	/// this class encapsulate user-control state based on function/gesture selection. It tracks which gesture is associated with which function and 
	/// ensures related changes (e.g. if you select a gesture and it conflicts with left or right, it really selects the other option, which of course
	/// may uncheck some gestures on the other side) occur when a user changes it. It ensures the unselecting of all objects in the functions/gesture 
	/// collection when one is selected e.g.
	/// 
	/// 
	/// Also tracks when functions are dragged 
	/// and when that ends to ensure it populates the view models correctly.
	/// HAS TO BE EXTREMELY FAST
	/// </summary>
	public class UserControlSelectionManager : IDisposable
	{
		#region Constructor

		/// <summary>
		/// Private variables
		/// </summary>
		private readonly ConfigurationPanelViewModel _panelVM;
		/// <summary>
		/// Kept so the last input kind can be read when a gesture selection is tracked.
		/// </summary>
		private readonly IInputTracker _inputTracker;
		/// <summary>
		/// Acquired in the constructor and released only in Dispose, so the tracker scope lives
		/// exactly as long as this manager.
		/// </summary>
		private readonly IDisposable _inputTrackingScope;

		/// <summary>
		/// Written by SetDraggedGesture; nothing in this class reads it back.
		/// </summary>
		private GestureViewModel _draggedGesture;

		public UserControlSelectionManager(ConfigurationPanelViewModel panelVM, IInputTracker inputTracker)
		{
			_panelVM = panelVM;

			// Throws when inputTracker is null; panelVM is stored without a check, so a null panel
			// fails later on the first property access.
			_inputTracker = inputTracker.ThrowIfNull("inputTracker");
			_inputTrackingScope = _inputTracker.AcquireInputTrackingScope();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns the configured gestures based on current state, accounting for RL swapping transparently if necessary e.g.
		/// </summary>
		/// <param name="side">The side to get the gesture for, since this is a breakdown of left-and-right</param>
		/// <param name="gestureType">The type of gesture to get from that side</param>
		/// <returns>The found gesture</returns>
		public IGestureViewModel GetGesture(Side side, UserControlGesture gestureType)
		{
			// Any side other than Left falls through to the right-hand gestures.
			IEnumerable<IGestureViewModel> gestures = (side == Side.Left) ? LeftGestures : RightGestures;
			// Matches by IsGestureSimilar rather than equality and returns the first hit, or null
			// when the side has no similar gesture.
			return gestures.FirstOrDefault(g => g.GestureType.IsGestureSimilar(gestureType));
		}

		/// <summary>
		/// Function to encapsulate the possibly conflicting side setting states when getting gestures.
		/// thread: UI
		/// </summary>
		public void PopulateGestures()
		{
			// Re-linking view models to functions is display sync only, so undo transactions are
			// ignored for the whole pass.
			using (GlobalFittingData.Instance.UndoMgr.AcquireIgnoreTransactionsScope())
			{
				// Materialised once so the loops below do not re-concatenate both sides for every
				// gesture.
				var gestures = LeftGestures.Concat(RightGestures).ToList();

				gestures.ForEach(i =>
				{
					foreach (FunctionViewModel f in Functions)
					{
						foreach (UserControlFunction func in f.Functions)
						{
							if (func == i.SelectedFunction) 
							{
								// Only rewrites gestures whose view model is missing or of another
								// function type, so repeated calls make no further changes.
								if (i.SelectedFunctionViewModel == null || i.SelectedFunctionViewModel.FunctionType != f.FunctionType)
								{
									// The false flag is passed because this is a re-sync;
									// AssignFunctionToGesture passes true for real changes.
									i.SetSelectedFunction(func, false);
									i.SelectedFunctionViewModel = f;
								}
							}
						}
					}
				});
			}
		}

		/// <summary>
		/// Lots of updates that are necessary to ensure the controls are in line with the new selection state
		/// </summary>
		/// <param name="function"></param>
		/// <param name="isSelected"></param>
		internal void SelectFunction(FunctionViewModel function, bool isSelected)
		{
			// Unselect all other functions
			foreach (FunctionViewModel func in Functions.Where(x => x != function))
			{
				// Only one function may be selected at a time, so the others are cleared before
				// this one is set.
				func.SetSelected(false);
			}

			// Update select state of the function
			function.SetSelected(isSelected);

			// Update all function view models
			Functions.ForEach(f => f.RefreshIsAnyFunctionSelected());

			// Update all gestures if the function is selected
			LeftGestures.ForEach(lg => lg.UpdateCurrentDropState(function.Functions, isSelected));
			// Both sides must be told so drop targets on either ear highlight for the selected
			// function set.
			RightGestures.ForEach(rg => rg.UpdateCurrentDropState(function.Functions, isSelected));

			// Raise event for state changed
			RaiseSelectionChangedEvent();
		}


		/// <summary>
		/// Takes the selected function before it is cleared below; with no function selected,
		/// nothing is assigned or tracked and only the event is raised.
		/// </summary>
		internal void SelectGesture(IGestureViewModel gesture)
		{
			// Get the selected function before it has been deleted
			FunctionViewModel function = Functions.FirstOrDefault(f => f.IsSelected);

			// Assign function to gesture
			if (function != null)
			{
				// Link the view model first, because SetSelected(false) below clears the selection
				// this reads from.
				gesture.SelectedFunctionViewModel = function;

				// Update the selected function
				Functions.ForEach(f => f.SetSelected(false));

				// Update the drop state of all gestures
				AllGestures.ForEach(g => g.ResetCurrentDropState());

				// Tracking uses the last input kind, such as click or drag, taken from the tracker
				// acquired in the constructor.
				TrackData.TrackUserControlsAction(_inputTracker.LastInput.ToDataTrackingString(), function.FunctionType.GetDataTrackingId(), gesture.GestureType.GetDataTrackingId(), null);
			}

			// Raise event for state changed
			RaiseSelectionChangedEvent();
		}

		/// <summary>
		/// Indicates whether an instant button press should toggle a gesture or not.
		/// </summary>
		/// <returns></returns>
		internal bool IsClickOrDragInProgress()
		{
			// True while a function is selected by click or while a drag has started and not yet
			// ended.
			return Functions.Any(f => f.IsSelected || f.IsDragInProgress);
		}

		/// <summary>
		/// Moves the given functioin to the selected gesture after opening the transaction
		/// </summary>
		/// <param name="gesture"></param>
		/// <param name="selectedFunction"></param>
		internal void AssignFunctionToGesture(IGestureViewModel gesture,  UserControlFunction selectedFunction)
		{
			/*
			 * Known special cases:
			 * 1. If a function is used on a wireless instrument, the reciprocal gesture on the opposite side default 
			 *    to Disabled function 
			 *   	
			 * 2. If a function is used on either a wireless instrument, the another eligible gesture (ie TinnitusUp) 
			 *    on the reciprocal gesture on the opposite side default to Disabled function, this particularly applies 
			 *    to the TinnitusUp/TinnitusDown and VolumeUp/VolumeDown gestures
			 */

			GestureViewModel reciprocalGesture = null;
			
			// 1. If a function is used on a wireless instrument, the reciprocal gesture on the opposite side default to Disabled function 
			if (!gesture.IsWireless && gesture.CurrentSide == FittingSide.Binaural)
			{
				// Only non-wireless gestures in a binaural fitting mirror onto the same gesture
				// type on the other ear.
				reciprocalGesture = GetGesture(gesture.Side.GetOtherSide(), gesture.GestureType) as GestureViewModel;

				// Apply function to reciprocal gesture ONLY if this function is available for use (NO undo transaction)
				if (reciprocalGesture != null && reciprocalGesture.EnabledFunctions.Contains(selectedFunction)) 
				{
					// Mirrored only when the other gesture lists the function as enabled,
					// otherwise the other ear is left as it was.
					reciprocalGesture?.SetSelectedFunction(selectedFunction, true);
				}
			}


			// 2. If a function is used on a wireless instrument, the another eligible gesture (ie TinnitusUp) on the reciprocal gesture on the opposite side default to Disabled function, this particularly applies to the TinnitusUp/TinnitusDown and VolumeUp/VolumeDown gestures
			if (AllGestures.Any(x => x.GestureType.IsTransmitterSpecificGesture()))
			{
				// Runs whenever any gesture is transmitter-specific, and may override what step 1
				// set on the reciprocal gesture.
				reciprocalGesture = GetGesture(gesture.Side.GetOtherSide(), gesture.GestureType) as GestureViewModel;

				// If new function is in a 'power off' family, or ManualAlert, then selecting it will also select it on the reciprocal side
				if (selectedFunction.IsPowerOff() || selectedFunction == UserControlFunction.ManualAlert)
				{
					// Power-off family and ManualAlert must match on both ears, so the reciprocal
					// gesture takes the same function.
					reciprocalGesture?.SetSelectedFunction(selectedFunction, true);
				}
				else
				{
					// If the reciprocal function is in a 'power off' family (power off, PowerOff_Tinnitus, PowerOff_Volume), then new function will also disable it on the reciprocal side
					// If the reciprocal function is a ManualAlert then new function will also select 'Disabled' on the reciprocial side to force 'Power off' back on the reciprocal side.
					if (reciprocalGesture != null && (reciprocalGesture.SelectedFunction.IsPowerOff() || reciprocalGesture.SelectedFunction == UserControlFunction.ManualAlert))
					{
						// Moving away from power-off or ManualAlert on one ear resets the other
						// ear to Disabled so the pair never stays half-set.
						reciprocalGesture.SetSelectedFunction(UserControlFunction.Disabled, true);
					}
				}
			}

			// apply the function
			gesture.SetSelectedFunction(selectedFunction, true);

			// refresh all gestures
			foreach (IGestureViewModel g in AllGestures)
			{
				// The reciprocal updates above come first, then every gesture's drop state is
				// cleared.
				g.ResetCurrentDropState();
			}

			// Re-links the view models after SetSelectedFunction, which changes only the function
			// and not SelectedFunctionViewModel.
			PopulateGestures();

			// Raise event for state changed
			RaiseSelectionChangedEvent();
		}

		#endregion

		#region Properties
		/// <summary>
		/// Live view onto the panel's collections; nothing is cached here, so panel changes show at
		/// once.
		/// </summary>
		public IList<FunctionViewModel> Functions { get { return _panelVM.UserControlFunctions; } }

		public bool SupportsBroadcastFunctionality { get { return _panelVM.SupportsBroadcastFunctionality; } }

		public bool SupportsAccessoryVolumeFunction { get { return _panelVM.SupportsAccessoryVolumeFunction; } }

		public IEnumerable<IGestureViewModel> RightGestures { get { return _panelVM.RightGestures; } }

		public IEnumerable<IGestureViewModel> LeftGestures { get { return _panelVM.LeftGestures; } }

		#endregion

		#region Events

		public event EventHandler SelectionChanged;

		#endregion

		#region Private Properties

		public bool IsAnyFunctionSelected { get { return Functions.Any(f => f.IsSelected); } }

		/// <summary>
		/// True only when a gesture's linked function view model is itself currently selected.
		/// </summary>
		public bool IsAnyGestureSelected { get { return AllGestures.Any(g => g.SelectedFunctionViewModel != null && g.SelectedFunctionViewModel.IsSelected); } }

		/// <summary>
		/// Builds a new list on every access, so callers that loop repeatedly should hold the
		/// result.
		/// </summary>
		private List<IGestureViewModel> AllGestures { get { return LeftGestures.Concat(RightGestures).ToList(); } }

		#endregion

		#region Private Methods

		internal void RaiseSelectionChangedEvent()
		{
			// Passes null EventArgs; handlers must not dereference the args.
			SelectionChanged?.Invoke(this, null);
		}

		#region Drag Drop API
		internal void SetDraggedGesture(GestureViewModel gesture)
		{
			_draggedGesture = gesture;

			// Refresh drop state for all gestures
			AllGestures.Where(g => g != gesture).ToList().ForEach(g => g.RefreshCurrentDropTargetState());
		}

		internal void OnFunctionDragStart()
		{
			Functions.ForEach(f => f.IsDragInProgress = true);
		}

		internal void OnFunctionDragEnd()
		{
			Functions.ForEach(f => f.IsDragInProgress = false);
		}

		internal void OnGesturePositionChanged(GestureViewModel gesture, UserControlFunction function)
		{
			// The function and gesture arguments are not used; the panel rebuilds every gesture.
			_panelVM.RefreshGesturesAfterPositionChanged();
			RaiseSelectionChangedEvent();
		}
		#endregion Drag Drop

		#region Cleanup

		public void Dispose()
		{
			// Releases the scope taken in the constructor; calling Dispose twice disposes it
			// twice.
			_inputTrackingScope.Dispose();
		}
		#endregion Cleanup
		#endregion
	}
}

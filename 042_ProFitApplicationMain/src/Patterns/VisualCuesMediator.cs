/*
 * Keeps one adjustment's visual-cue state and broadcasts it to renderers through the
 * SelectedAdjustmentsChanged event. That state is the selected, hovered and weakly selected
 * adjustment indices for each fitting side, plus which frequency segments of the curve are
 * highlighted. Each Set...Indices method records the side the change came from and the side the
 * symbols are for, stores the indices, and raises one event carrying all three index maps
 * together. The FittingModel's SideChanged event is handled through a deferred invoke, where the
 * current selection is either re-sent for the new side or cleared when the two sides' circuits are
 * incompatible. IsAdjustmentSelected is recomputed when selection, hover or the
 * inactive-adjustments mode changes, and raises its own event only when its value flips.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FrequencyRangeSelection;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using Shared.Framework.Components;
using System;
using System.Collections.Generic;

namespace ProFit.Application.Main.Patterns
{
	public class VisualCuesMediator : IDisposable
	{
		/// <summary>
		/// Create a new instance of the visual cues mediator.  This class plays
		/// the role of the Mediator pattern for channel state updates across
		/// different graph renderers and curve renderers.
		/// </summary>
		public VisualCuesMediator(string adjustmentName, CurveInputLevel curveInputLevel, FittingModel state)
		{
			this.AdjustmentName = adjustmentName;
			this.State = state;

			this.ClearSelectionWhenGraphLosesFocus = true;

			this.CurveInputLevel = curveInputLevel;

			// This runs before anyone can subscribe, so the first value is set without notifying
			// anyone. That value is true, because AllowInactiveAdjustments starts false.
			RefreshIsAdjustmentSelected();
			State.SideChanged += State_SideChanged;

			this.SetFromSide = FittingSide.None;
			// The backing field starts false, so this assignment takes the change path and builds
			// the full-bandwidth segment list from State. State must therefore already be
			// assigned. The event it raises has no subscribers yet.
			this.FullyHighlightedCurve = true;
			this.DoesFireSelectedAdjustmentsChangedEventOnSideChanged = true;
		}

		private string _AdjustmentName;
		public string AdjustmentName
		{
			get
			{
				return _AdjustmentName;
			}
			private set
			{
				_AdjustmentName = value;
			}
		}

		private FittingModel _State;
		public FittingModel State
		{
			get
			{
				return _State;
			}
			private set
			{
				_State = value;
			}
		}

		/// <summary>
		/// Holds the side the latest Set...Indices call targeted. It is assigned even when that
		/// call ends up raising no event.
		/// </summary>
		private FittingSide _SideToShowSymbols;
		public FittingSide SideToShowSymbols
		{
			get
			{
				return _SideToShowSymbols;
			}
			private set
			{
				_SideToShowSymbols = value;
			}
		}

		/// <summary>
		/// Holds the side the latest change was made from, as given by the caller. It is passed to
		/// listeners as the event's setFromSide.
		/// </summary>
		private FittingSide _SetFromSide;
		public FittingSide SetFromSide
		{
			get
			{
				return _SetFromSide;
			}
			private set
			{
				_SetFromSide = value;
			}
		}

		public bool ClearSelectionWhenGraphLosesFocus { get; set; }

		/// <summary>
		/// SetFromSide is assigned first so the event raised by the FullyHighlightedCurve setter
		/// carries the caller's side. If hilite equals the current value, nothing is raised, but
		/// SetFromSide still changes.
		/// </summary>
		public void SetFullyHighlightedCurve(FittingSide setFromSide, bool hilite)
		{
			this.SetFromSide = setFromSide;
			this.FullyHighlightedCurve = hilite;
		}

		private bool _FullyHighlightedCurve;
		public bool FullyHighlightedCurve
		{
			get
			{
				return _FullyHighlightedCurve;
			}
			private set
			{
				// The segment field is written directly, bypassing the HighlightedCurveSegments
				// setter, so one change raises at most one event. That event is tagged Binaural
				// rather than the current side.
				if (_FullyHighlightedCurve != value)
				{
					if (value)
					{
						// Full highlighting is a single range from 1 to the product's maximum
						// bandwidth; for a maximum of 8000 that is the one range (1, 8000).
						// Turning it off sets the list to null, so later events use the
						// constructor without segments.
						int maxBW = this.State.GetMaxProductBandwidth();
						this._HighlightedCurveSegments = new List<FrequencyHighlightRange>() { new FrequencyHighlightRange(1, maxBW) };
					}
					else
						this._HighlightedCurveSegments = null;

					_FullyHighlightedCurve = value;
					FireSelectedAdjustmentsChanged(FittingSide.Binaural, this.SetFromSide,
						this.SelectedIndices, this.HoveredIndices, this.WeakSelectedIndices,
						this.HighlightedCurveSegments);
				}
			}
		}

		void State_SideChanged(object sender, EventArgs e)
		{
			// The side change is not handled inline; it is posted through the application
			// controller's BeginInvoke. It therefore runs later and may run after Dispose.
			AppController.Instance.BeginInvoke.BeginInvoke(new Action(() =>
			{
				Invoked_State_SideChanged(sender, e);
			}));
		}

		private bool _doesFireSelectedAdjustmentsChangedEventOnSideChanged = true;
		public bool DoesFireSelectedAdjustmentsChangedEventOnSideChanged
		{
			get { return this._doesFireSelectedAdjustmentsChangedEventOnSideChanged; }
			set { this._doesFireSelectedAdjustmentsChangedEventOnSideChanged = value; }
		}

		void Invoked_State_SideChanged(object sender, EventArgs e)
		{
			// A callback queued before Dispose can still arrive, and this check stops it from
			// acting on a disposed mediator.
			if (this._IsDisposed)
				return;

			FittingSide sideToShow = State.CurrentSide;

			// Left, Right and Binaural are handled the same way. Any other side value, such as
			// None, leaves the selection and listeners untouched.
			switch (sideToShow)
			{
				case FittingSide.Left:
				case FittingSide.Right:
					// With compatible circuits, the existing selection is re-sent for the new
					// side. When DoesFireSelectedAdjustmentsChangedEventOnSideChanged is false,
					// nothing is raised here.
					if (!this.State.BinauralCircuitsIncompatible)
					{
						if (DoesFireSelectedAdjustmentsChangedEventOnSideChanged)
							FireSelectedAdjustmentsChanged(State.CurrentSide, FittingSide.None, SelectedIndices, 
								HoveredIndices, WeakSelectedIndices, this.HighlightedCurveSegments);
					}
					else
					{
						// If the binaural circuits are incompatible
						// The only adjustments that should be selected when one side
						// is selected is Overall Loudness.
						SetSelectedAdjustmentIndices(FittingSide.None, new List<int>(1));
					}

				break;
				
				case FittingSide.Binaural:
					if (!this.State.BinauralCircuitsIncompatible)
					{
						if (DoesFireSelectedAdjustmentsChangedEventOnSideChanged)
							FireSelectedAdjustmentsChanged(State.CurrentSide, FittingSide.None, SelectedIndices, 
								HoveredIndices, WeakSelectedIndices, this.HighlightedCurveSegments);
					}
					else
					{
						// If the binaural circuits are incompatible
						// The only adjustments that should be selected when one side
						// is selected is Overall Loudness.
						SetSelectedAdjustmentIndices(FittingSide.None, new List<int>(1));
					}
				break;
			}
		}

		bool _AllowInactiveAdjustments;
		/// <summary>
		/// Setting this recomputes IsAdjustmentSelected at once. While it is false, the adjustment
		/// always counts as selected.
		/// </summary>
		public bool AllowInactiveAdjustments
		{
			get
			{
				return _AllowInactiveAdjustments;
			}
			set
			{
				_AllowInactiveAdjustments = value;
				RefreshIsAdjustmentSelected();
			}
		}

		public bool IsAdjustmentSelected { get; private set; }
		
		bool _IsAdjustmentMousedOver;
		public bool IsAdjustmentMousedOver
		{
			get
			{
				return _IsAdjustmentMousedOver;
			}
		}

		public void SetAdjustmentMousedOver(bool mousedOver)
		{
			_IsAdjustmentMousedOver = mousedOver;
			RefreshIsAdjustmentSelected();
		}

		/// <summary>
		/// Example: with AllowInactiveAdjustments true, no mouse-over and empty Left and Right
		/// selections, the result is false. A later SetAdjustmentMousedOver(true) makes it true and
		/// raises IsAdjustmentSelectedChanged once. Hovered and weak indices and the Binaural entry
		/// are not considered.
		/// </summary>
		private void RefreshIsAdjustmentSelected()
		{
			bool oldValue = IsAdjustmentSelected;
			IsAdjustmentSelected = !AllowInactiveAdjustments || 
				_IsAdjustmentMousedOver || LeftSelectedIndices.Count > 0 || RightSelectedIndices.Count > 0;
			if (oldValue != IsAdjustmentSelected)
				if (IsAdjustmentSelectedChanged != null)
					IsAdjustmentSelectedChanged(this, EventArgs.Empty);
		}

		public event EventHandler IsAdjustmentSelectedChanged;

        private List<FrequencyRange> _FrequenciesSelectedInBasic = new List<FrequencyRange>();
		public List<FrequencyRange> FrequenciesSelectedInBasic
		{
			get { return _FrequenciesSelectedInBasic; }
		}

		public bool ShowIncrease { get; private set; }

		public bool ShowDecrease { get; private set; }
		
		public CurveInputLevel CurveInputLevel { get; private set; }

		/// <summary>
		/// Each of the three index maps starts with an empty list for Left, Right and Binaural.
		/// This lets the Left/Right accessors and RefreshIsAdjustmentSelected index them without a
		/// key check.
		/// </summary>
		private Dictionary<FittingSide, List<int>> _SelectedIndices = new Dictionary<FittingSide, List<int>>() 
			{ { FittingSide.Left, new List<int>() }, { FittingSide.Right, new List<int>() }, { FittingSide.Binaural, new List<int>() } };

		public List<int> LeftSelectedIndices 
		{ 
			get
			{
				return _SelectedIndices[FittingSide.Left];
			}
			set
			{
				_SelectedIndices[FittingSide.Left] = value;
			}
		}

		public List<int> RightSelectedIndices 
		{
			get
			{
				return _SelectedIndices[FittingSide.Right];
			}
			set
			{
				_SelectedIndices[FittingSide.Right] = value;
			}
		}

		public Dictionary<FittingSide, List<int>> SelectedIndices
		{
			get { return this._SelectedIndices; }
		}

		private Dictionary<FittingSide, List<int>> _HoveredIndices = new Dictionary<FittingSide, List<int>>() 
			{ { FittingSide.Left, new List<int>() }, { FittingSide.Right, new List<int>() }, { FittingSide.Binaural, new List<int>() } };

		public List<int> LeftHoveredIndices 
		{ 
			get
			{
				return _HoveredIndices[FittingSide.Left];
			}
			set
			{
				_HoveredIndices[FittingSide.Left] = value;
			}
		}

		public List<int> RightHoveredIndices 
		{
			get
			{
				return _HoveredIndices[FittingSide.Right];
			}
			set
			{
				_HoveredIndices[FittingSide.Right] = value;
			}
		}

		public Dictionary<FittingSide, List<int>> HoveredIndices
		{
			get { return this._HoveredIndices; }
		}

		private Dictionary<FittingSide, List<int>> _WeakSelectedIndices = new Dictionary<FittingSide, List<int>>() 
			{ { FittingSide.Left, new List<int>() }, { FittingSide.Right, new List<int>() }, { FittingSide.Binaural, new List<int>() } };

		public List<int> LeftWeakSelectedIndices 
		{ 
			get
			{
				return _WeakSelectedIndices[FittingSide.Left];
			}
			set
			{
				_WeakSelectedIndices[FittingSide.Left] = value;
			}
		}

		public List<int> RightWeakSelectedIndices 
		{
			get
			{
				return _WeakSelectedIndices[FittingSide.Right];
			}
			set
			{
				_WeakSelectedIndices[FittingSide.Right] = value;
			}
		}

		public Dictionary<FittingSide, List<int>> WeakSelectedIndices
		{
			get { return this._WeakSelectedIndices; }
		}

        private List<FrequencyHighlightRange> _HighlightedCurveSegments = new List<FrequencyHighlightRange>();
		/// <summary>
		/// SetFromSide is stored before the segments so the raised event reports the caller's side.
		/// </summary>
		public void SetHighlightedCurveSegments(FittingSide setFromSide, List<FrequencyHighlightRange> segs)
		{
			this.SetFromSide = setFromSide;
			this.HighlightedCurveSegments = segs;
		}

		public List<FrequencyHighlightRange> HighlightedCurveSegments 
		{ 
			get
			{
				return _HighlightedCurveSegments; 
			}
			private set
			{
				// Lists are compared by reference. Passing a new list with the same contents still
				// raises an event, while passing the current list back raises nothing.
				if (_HighlightedCurveSegments != value)
				{
					// Replacing one empty list with another empty list counts as no change, and
					// the stored list is kept.
					if ((_HighlightedCurveSegments != null) && (_HighlightedCurveSegments.Count == 0) && (value != null) && (value.Count == 0))
						return;

					_HighlightedCurveSegments = value;
					// Unlike the index setters, this tags the event with State.CurrentSide.
					FireSelectedAdjustmentsChanged(this.State.CurrentSide, SetFromSide, this.SelectedIndices,
						this.HoveredIndices, this.WeakSelectedIndices, HighlightedCurveSegments);
				}
			}
		}

		public void SetHoveredAdjustmentIndices(FittingSide setFromSide, List<int> indices)
		{
			SetHoveredAdjustmentIndices(State.CurrentSide, setFromSide, indices);
		}

		/// <summary>
		/// sideToShowSymbols picks which map entry receives the indices; the two-argument overload
		/// uses State.CurrentSide. Once an update occurs, indices must not be null, because it is
		/// copied with GetRange.
		/// </summary>
		public void SetHoveredAdjustmentIndices(FittingSide sideToShowSymbols, FittingSide setFromSide, List<int> indices)
		{
			bool updated = false;
			SetFromSide = setFromSide;
			SideToShowSymbols = sideToShowSymbols;

			// updated stays false only when sideToShowSymbols equals the current side and is not
			// Left, Right or Binaural. In that case nothing is stored and no event is raised.
			if (sideToShowSymbols != State.CurrentSide)
				updated = true;

			if (sideToShowSymbols == FittingSide.Left)
			{
				LeftHoveredIndices = indices;
				updated = true;
			}
			else if (sideToShowSymbols == FittingSide.Right)
			{
				RightHoveredIndices = indices;
				updated = true;
			}
			else if (sideToShowSymbols == FittingSide.Binaural)
			{
				LeftHoveredIndices = RightHoveredIndices = indices;
				updated = true;
			}

			// If there is any change, then update all lists and notify listeners
			if (updated)
			{
				// For Left or Right, the caller's list assigned just above is replaced here by a
				// copy, so later edits to the caller's list do not show. Any other side, such as
				// None, gets its own entry added to the map.
				_HoveredIndices[sideToShowSymbols] = indices.GetRange(0, indices.Count);

				// For Binaural, all three entries share the caller's list itself, overwriting the
				// copy. Any later edit to that list shows on every side.
				if (sideToShowSymbols == FittingSide.Binaural)
					_HoveredIndices[FittingSide.Left] = _HoveredIndices[FittingSide.Right] = _HoveredIndices[FittingSide.Binaural] = indices;

				// IsAdjustmentSelected is refreshed before the event so listeners see the current
				// value. It is refreshed again after, so a change a handler makes through the
				// public index properties (which do not refresh it themselves) is picked up. The
				// event is tagged with State.SupportedSide and carries no segments.
				RefreshIsAdjustmentSelected();
				FireSelectedAdjustmentsChanged(State.SupportedSide, SetFromSide, SelectedIndices, HoveredIndices, WeakSelectedIndices, null);
				RefreshIsAdjustmentSelected();
			}
		}

		public void SetWeakSelectedAdjustmentIndices(FittingSide setFromSide, List<int> indices)
		{
			SetWeakSelectedAdjustmentIndices(State.CurrentSide, setFromSide, indices);
		}

		/// <summary>
		/// Works like SetHoveredAdjustmentIndices, with the same copy and sharing rules, but on the
		/// weak-selection map.
		/// </summary>
		public void SetWeakSelectedAdjustmentIndices(FittingSide sideToShowSymbols, FittingSide setFromSide, List<int> indices)
		{
			bool updated = false;
			SetFromSide = setFromSide;
			SideToShowSymbols = sideToShowSymbols;

			if (sideToShowSymbols != State.CurrentSide)
				updated = true;

			if (sideToShowSymbols == FittingSide.Left)
			{
				LeftWeakSelectedIndices = indices;
				updated = true;
			}
			else if (sideToShowSymbols == FittingSide.Right)
			{
				RightWeakSelectedIndices = indices;
				updated = true;
			}
			else if (sideToShowSymbols == FittingSide.Binaural)
			{
				LeftWeakSelectedIndices = RightWeakSelectedIndices = indices;
				updated = true;
			}

			// If there is any change, then update all lists and notify listeners
			if (updated)
			{
				_WeakSelectedIndices[sideToShowSymbols] = indices.GetRange(0, indices.Count);

				if (sideToShowSymbols == FittingSide.Binaural)
					_WeakSelectedIndices[FittingSide.Left] = _WeakSelectedIndices[FittingSide.Right] = _WeakSelectedIndices[FittingSide.Binaural] = indices;

				RefreshIsAdjustmentSelected();
				FireSelectedAdjustmentsChanged(State.SupportedSide, SetFromSide, SelectedIndices, HoveredIndices, WeakSelectedIndices, null);
				RefreshIsAdjustmentSelected();
			}
		}

		public void SetSelectedAdjustmentIndices(FittingSide setFromSide, List<int> indices)
		{
			SetSelectedAdjustmentIndices(State.CurrentSide, setFromSide, indices, true, true);
		}

		/// <summary>
		/// Follows the hover pattern and adds the increase and decrease symbol flags; a change to
		/// either flag alone also counts as an update. The two-argument overload passes true for
		/// both.
		/// </summary>
		public void SetSelectedAdjustmentIndices(FittingSide sideToShowSymbols, FittingSide setFromSide, List<int> indices, bool showIncrease, bool showDecrease)
		{
			bool updated = false;
			SetFromSide = setFromSide;
			SideToShowSymbols = sideToShowSymbols;

			if (sideToShowSymbols != State.CurrentSide)
				updated = true;

			if (ShowIncrease != showIncrease)
			{
				ShowIncrease = showIncrease;
				updated = true;
			}

			if (ShowDecrease != showDecrease)
			{
				ShowDecrease = showDecrease;
				updated = true;
			}

			if (sideToShowSymbols == FittingSide.Left)
			{
				LeftSelectedIndices = indices;
				updated = true;
			}
			else if (sideToShowSymbols == FittingSide.Right)
			{
				RightSelectedIndices = indices;
				updated = true;
			}
			else if (sideToShowSymbols == FittingSide.Binaural)
			{
				LeftSelectedIndices = RightSelectedIndices = indices;
				updated = true;
			}

			// If there is any change, then update all lists and notify listeners
			if (updated)
			{
				_SelectedIndices[sideToShowSymbols] = indices.GetRange(0, indices.Count);

				// Example: SetSelectedAdjustmentIndices(Binaural, Left, [2, 5], true, true) leaves
				// Left, Right and Binaural all holding that list. The refresh then sees a Left
				// count of 2 and reports the adjustment as selected.
				if (sideToShowSymbols == FittingSide.Binaural)
					_SelectedIndices[FittingSide.Left] = _SelectedIndices[FittingSide.Right] = _SelectedIndices[FittingSide.Binaural] = indices;

				RefreshIsAdjustmentSelected();
				FireSelectedAdjustmentsChanged(State.SupportedSide, SetFromSide, SelectedIndices, HoveredIndices, WeakSelectedIndices, null);
				RefreshIsAdjustmentSelected();
			}
		}

		/// <summary>
		/// Subscribers are held in a WeakMulticastDelegate rather than a plain delegate field. Add
		/// and remove go through its static helpers, which take the field by reference.
		/// </summary>
		private WeakMulticastDelegate<EventHandler<VisualCuesUpdatedEventArgs>> _SelectedAdjustmentsChanged;
		public event EventHandler<VisualCuesUpdatedEventArgs> SelectedAdjustmentsChanged
		{
			add
			{
				WeakMulticastDelegate<EventHandler<VisualCuesUpdatedEventArgs>>.Add(ref _SelectedAdjustmentsChanged, value);
			}
			remove
			{
				WeakMulticastDelegate<EventHandler<VisualCuesUpdatedEventArgs>>.Remove(ref _SelectedAdjustmentsChanged, value);
			}
		}

		void FireSelectedAdjustmentsChanged(FittingSide side, FittingSide setFromSide, 
			Dictionary<FittingSide, List<int>> selectedIndices, Dictionary<FittingSide, List<int>> hoveredIndices, 
			Dictionary<FittingSide, List<int>> weakSelectedIndices,
			List<FrequencyHighlightRange> highlightedCurveSegments)
		{
			// Nothing is raised when there are no subscribers or selectedIndices is null. A null
			// segment list selects the event-args constructor without segments instead of passing
			// null along.
			if (this._SelectedAdjustmentsChanged != null)
				if (selectedIndices != null)
					if (highlightedCurveSegments != null)
						this._SelectedAdjustmentsChanged.Invoke(this, 
							new VisualCuesUpdatedEventArgs(side, setFromSide, CurveInputLevel, selectedIndices, hoveredIndices, weakSelectedIndices, highlightedCurveSegments));
					else
						this._SelectedAdjustmentsChanged.Invoke(this,
							new VisualCuesUpdatedEventArgs(side, setFromSide, CurveInputLevel, selectedIndices, hoveredIndices, weakSelectedIndices));
		}

		bool _IsDisposed = false;
		public void Dispose()
		{
			// The flag is set before unsubscribing, so any SideChanged callback already queued
			// through BeginInvoke returns early.
			this._IsDisposed = true;
			this.State.SideChanged -= State_SideChanged;
		}
	}
}

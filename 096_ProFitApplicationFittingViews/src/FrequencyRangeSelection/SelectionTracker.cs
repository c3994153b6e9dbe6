using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.FrequencyRangeSelection
{
	/// <summary>
	/// Tracks selectable elements under one visual subtree and turns click, Ctrl+click and
	/// Shift+drag into IsSelected changes on their ISelectable objects. It is a DependencyObject so
	/// AllowLasso can be bound.
	/// </summary>
	public class SelectionTracker : DependencyObject
	{
		private FrequencyRangeMapping _FrequencyRangeMapping;
		private Point _OriginallyClickedScreenLocation;
		private FrameworkElement _OriginallyClickedElement;
		private FrameworkElement _OriginalSelectionGroupContainer;
		private Dictionary<FrameworkElement, SelectionData> _LoadedSelectableElements = new Dictionary<FrameworkElement, SelectionData>();
		private List<FrameworkElement> _SelectionsPreservedForCtrl_Click = new List<FrameworkElement>(); // _SelectionsPreservedForCtrl_Click will contain all Ctrl+Click selections we must not unselect when Shift+Clicking for the lasso effect

		#region Constructor

		public SelectionTracker(FrequencyRangeMapping mapping)
		{
			_FrequencyRangeMapping = mapping;
		}

		public SelectionTracker() : this(null) { }

		#endregion Constructor

		#region Routines

		private void AddSelectionObject(FrameworkElement selectableElement, ISelectable selectableObject, FrameworkElement selectionGroupContainer)
		{
			// Re-adding an element drops its old handlers and dictionary entry first, so a reused
			// element never gets two PreviewMouseDown subscriptions.
			if (_LoadedSelectableElements.ContainsKey(selectableElement))
			{
				StopTrackingSelection(selectableElement);
			}

			// The SelectionData is parked in Tag because the element may not be loaded yet, and
			// BeginTrackingSelection reads it back from there on Loaded. Anything else written to
			// Tag by this element would break that cast.
			selectableElement.Tag = new SelectionData(selectableObject, selectionGroupContainer);

			selectableElement.Loaded -= selectableElement_Loaded;
			selectableElement.Unloaded -= selectableElement_Unloaded;
			selectableElement.Loaded += selectableElement_Loaded;
			selectableElement.Unloaded += selectableElement_Unloaded;

			// Loaded will not fire for an element that is already in the tree, so tracking has to
			// start here in that case.
			if (selectableElement.IsLoaded)
			{
				BeginTrackingSelection(selectableElement);
			}
		}

		private void selectableElement_Loaded(object sender, RoutedEventArgs e)
		{
			BeginTrackingSelection((FrameworkElement)sender);
		}

		private void selectableElement_Unloaded(object sender, RoutedEventArgs e)
		{
			StopTrackingSelection((FrameworkElement)sender);
		}

		private void BeginTrackingSelection(FrameworkElement selectableElement)
		{
			// The guard keeps Loaded firing more than once from adding a duplicate key or a second
			// set of handlers.
			if (!_LoadedSelectableElements.ContainsKey(selectableElement))
			{
				_LoadedSelectableElements.Add(selectableElement, (SelectionData)selectableElement.Tag);
				selectableElement.PreviewMouseDown += element_PreviewMouseDown;
				selectableElement.MouseEnter += element_MouseEnter;
			}
		}

		private void StopTrackingSelection(FrameworkElement unloadedElement)
		{
			_LoadedSelectableElements.Remove(unloadedElement);
			unloadedElement.PreviewMouseDown -= element_PreviewMouseDown;
			unloadedElement.MouseEnter -= element_MouseEnter;
		}

		private void element_MouseEnter(object sender, MouseEventArgs e)
		{
			FrameworkElement slot = (FrameworkElement)sender;
			// Only loaded elements carry MouseEnter, so the indexer cannot miss here.
			_LoadedSelectableElements[slot].SelectableObject.IsSelectionPreviewed = true;
			// MouseLeave is hooked per hover and unhooked in its own handler, so each entry gets
			// exactly one leave.
			slot.MouseLeave += selectionPreviewedElement_MouseLeave;
		}
		
		private void selectionPreviewedElement_MouseLeave(object sender, MouseEventArgs e)
		{
			FrameworkElement mouseLeftElement = (FrameworkElement)sender;
			mouseLeftElement.MouseLeave -= selectionPreviewedElement_MouseLeave;

			SelectionData selectionData;

			// The element may have been unloaded while hovered, so TryGetValue is used rather than
			// the indexer.
			if (_LoadedSelectableElements.TryGetValue(mouseLeftElement, out selectionData))
			{
				selectionData.SelectableObject.IsSelectionPreviewed = false;
			}
		}

		private void element_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			FrameworkElement clickedSlot = (FrameworkElement)sender;

			// we need to focus the element which was clicked on to ensure that the keyboard focus stays there instead of reverting back to the Common Callout
			// Removing the Callout from the focus scope by using FocusManager.IsFocusScope="False" doesn't work or else we would do it instead of the following dance
			bool wasPreviouslyFocusable = clickedSlot.Focusable;
			// Focus() does nothing on an element that is not Focusable, so focusability is granted
			// just for the call and then restored.
			clickedSlot.Focusable = true;
			clickedSlot.Focus();
			clickedSlot.Focusable = wasPreviouslyFocusable;

			bool ctrlModified = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
			bool shiftModified = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

			// The preserved list only applies to the lasso that follows a Ctrl+click, so any
			// earlier lasso's list is cleared before this click decides.
			_SelectionsPreservedForCtrl_Click.Clear(); // clear out any Ctrl_Click selections left over from the last Shift_Click lasso

			ISelectable clickedSelectable = _LoadedSelectableElements[clickedSlot].SelectableObject;

			if (ctrlModified && (GetIgnoreCtrlClick(clickedSlot) == false))
			{
				//We only do the ctrl modified logic if GetIgnoreCtrlClick is off, otherwise ctrl+click behaves normally.
				PreserveSelectionsForCtrl_Click();

				// Ctrl+click toggles only the clicked object. The earlier snapshot keeps every
				// other current selection out of reach of a later Shift lasso.
				clickedSelectable.IsSelected = !clickedSelectable.IsSelected;

				//If ctrl+click reenabled everything again, put the focus
				//on the object clicked on see TFS260228.
				if (!IsAnyObjectSelected())
				{
					// Deselection must never leave nothing selected. Toggling off the last
					// selected object selects it again.
					clickedSelectable.IsSelected = true;
				}
			}
			else
			{
				// With a mapping, single and group clicks go through SelectFrequencyRanges so the
				// mapping decides what else gets cleared. Without one, everything is cleared and
				// only the clicked object is selected.
				if (_FrequencyRangeMapping != null)
				{
					if (clickedSelectable is FrequencyRange)
					{
						_FrequencyRangeMapping.SelectFrequencyRanges(new FrequencyRange[] { (FrequencyRange)clickedSelectable });
					}
					else if (clickedSelectable is FrequencyRangeGroup)
					{
						_FrequencyRangeMapping.SelectFrequencyRanges(((FrequencyRangeGroup)clickedSelectable).GetFrequencyRanges());
					}
					else
					{
						clickedSelectable.IsSelected = true;
					}
				}
				else
				{
					ClearAllSelections();
					clickedSelectable.IsSelected = true;
				}
			}

			bool AcceptSelectionForShiftLasso = false;

			// The lasso only extends from a previous anchor that is still loaded and lives in the
			// same group container as this click. Otherwise this click becomes the new anchor.
			if (shiftModified && AllowLasso && (_OriginallyClickedElement != null) && _OriginallyClickedElement.IsLoaded && HasOriginalSelectionGroupContainer(clickedSlot))
			{
				// first make sure that the element we started our lasso on still has its selection so we can use it's bounds for determining whether we want to select a slot as a result of hitting it with 'The Wave'.
				_LoadedSelectableElements[_OriginallyClickedElement].SelectableObject.IsSelected = true;
				ExtendSelectionWithLasso(e);
				AcceptSelectionForShiftLasso = true;
			}

			if (!AcceptSelectionForShiftLasso)
			{
				// The anchor is kept across Shift+clicks, so a chain of Shift+clicks always
				// measures from the first plain click.
				SaveOriginalSelectionClick(clickedSlot, e);
			}

			if (AllowLasso)
			{
				// Capturing keeps MouseMove and PreviewMouseUp arriving at this element while
				// dragging outside it. They are released together in element_PreviewMouseUp.
				clickedSlot.CaptureMouse(); // we need to capture the mouse for selection lassoing.  When the mouse button is released, we release it
			}

			clickedSlot.PreviewMouseUp += element_PreviewMouseUp;
			clickedSlot.MouseMove += element_MouseMove;
		}

		private void element_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			FrameworkElement slot = (FrameworkElement)sender;
		
			if (AllowLasso)
			{
				slot.ReleaseMouseCapture();
			}
			
			slot.PreviewMouseUp -= element_PreviewMouseUp;
			slot.MouseMove -= element_MouseMove;
		}

		private void element_MouseMove(object sender, MouseEventArgs e)
		{
			ExtendSelectionWithLasso(e);
		}

		private void SaveOriginalSelectionClick(FrameworkElement clickedElement, MouseButtonEventArgs e)
		{
			_OriginallyClickedElement = clickedElement;
			// The anchor is stored in screen coordinates so the lasso rectangle can be compared
			// with elements anywhere in the tree. For example, a click at (5,5) inside an element
			// at screen (100,200) is stored as (105,205).
			_OriginallyClickedScreenLocation = clickedElement.PointToScreen(e.GetPosition(clickedElement));
			_OriginalSelectionGroupContainer = _LoadedSelectableElements[clickedElement].SelectionGroupContainer;			
		}
		
		private bool HasOriginalSelectionGroupContainer(FrameworkElement f)
		{
			// Two elements without a container compare equal through null.
			return (_LoadedSelectableElements[f].SelectionGroupContainer == _OriginalSelectionGroupContainer);
		}

		private bool IsAnyObjectSelected()
		{
			bool isAnyObjectSelected = false;

			foreach (SelectionData data in _LoadedSelectableElements.Values)
			{
				if (data.SelectableObject.IsSelected)
				{
					isAnyObjectSelected = true;
					break;
				}
			}

			return isAnyObjectSelected;
		}

		private void PreserveSelectionsForCtrl_Click()
		{
			foreach (KeyValuePair<FrameworkElement, SelectionData> mapping in _LoadedSelectableElements)
			{
				if (mapping.Value.SelectableObject.IsSelected)
				{
					_SelectionsPreservedForCtrl_Click.Add(mapping.Key);
				}
			}
		}

		/// <summary>
		/// Every other element in the anchor's group is selected if its screen bounds intersect the
		/// rectangle from the anchor point to the pointer, and deselected if not. Ctrl-preserved
		/// elements and the anchor itself are left untouched.
		/// </summary>
		private void ExtendSelectionWithLasso(MouseEventArgs e)
		{
			if (AllowLasso == false)
			{
				return;
			}

			Point currentScreenLocation = _OriginallyClickedElement.PointToScreen(e.GetPosition(_OriginallyClickedElement));

			// Rect(Point, Point) normalises the corners, so dragging up or left still gives a
			// positive-size area.
			Rect lassoScreenArea = new Rect(_OriginallyClickedScreenLocation, currentScreenLocation);

			foreach (FrameworkElement element in _LoadedSelectableElements.Keys)
			{
				if (element == _OriginallyClickedElement) // don't touch the element we initially started the selection on (it's currently selected and we want it to stay that way unless Ctrl+Clicked)
				{
					continue;
				}
								
				if (_SelectionsPreservedForCtrl_Click.Contains(element))
				{
					continue;
				}

				if (HasOriginalSelectionGroupContainer(element) == false)
				{
					continue;
				}

				// The bounds come from the top-left corner plus ActualWidth and ActualHeight,
				// which ignores any render transform such as rotation.
				Rect elementScreenArea = new Rect(element.PointToScreen(new Point(0, 0)), new Size(element.ActualWidth, element.ActualHeight));

				_LoadedSelectableElements[element].SelectableObject.IsSelected = lassoScreenArea.IntersectsWith(elementScreenArea);
			}
		}

		private void ClearAllSelections()
		{
			foreach (SelectionData data in _LoadedSelectableElements.Values)
			{
				data.SelectableObject.IsSelected = false;
			}
		}

		#endregion Routines

		#region Public Methods

		public static SelectionTracker GetSelectionTracker(DependencyObject obj)
		{
			return (SelectionTracker)obj.GetValue(SelectionTrackerProperty);
		}

		public static void SetSelectionTracker(DependencyObject obj, SelectionTracker value)
		{
			obj.SetValue(SelectionTrackerProperty, value);
		}

		public static ISelectable GetSelectionObject(DependencyObject obj)
		{
			return (ISelectable)obj.GetValue(SelectionObjectProperty);
		}

		public static void SetSelectionObject(DependencyObject obj, ISelectable value)
		{
			obj.SetValue(SelectionObjectProperty, value);
		}

		#endregion Public Methods

		#region Public Methods

		/// <summary>
		/// Registers an element with the nearest SelectionTracker up the visual tree once an
		/// ISelectable is attached. The nearest IsSelectionGroupContainer, which may be the element
		/// itself, becomes its group.
		/// </summary>
		public static void SelectionObjectPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if ((d is FrameworkElement) && (e.NewValue is ISelectable))
			{
				ISelectable selectionObject = (ISelectable)e.NewValue;

				FrameworkElement selectableElement = (FrameworkElement)d;
				FrameworkElement parentSelectionGroupContainer = null;
				
				if (GetIsSelectionGroupContainer(selectableElement))
				{
					parentSelectionGroupContainer = selectableElement;
				}

				SelectionTracker parentTracker = GetSelectionTracker(selectableElement);

				DependencyObject currentObject = selectableElement;

				// keep walking up the visual tree until we find the SelectionTracker and Selection Group Container
				while ((parentTracker == DependencyProperty.UnsetValue) || (parentTracker == null))
				{
					currentObject = VisualTreeHelper.GetParent(currentObject);
					if (currentObject == null)
					{
						return;
					}
					parentTracker = GetSelectionTracker(currentObject);

					// Each container found overwrites the last, so the outermost container below
					// the tracker wins.
					if (GetIsSelectionGroupContainer(currentObject))
					{
						parentSelectionGroupContainer = currentObject as FrameworkElement;
					}
				}

				// Elements with no group container are never tracked.
				if (parentSelectionGroupContainer != null)
				{
					parentTracker.AddSelectionObject(selectableElement, selectionObject, parentSelectionGroupContainer);
				}
			}
		}

		class SelectionData
		{
			public readonly ISelectable SelectableObject;
			public readonly FrameworkElement SelectionGroupContainer; // holds on to a parent element which holds an ItemsSource containing all selectable elements.  We need this to keep track of elements which aren't being constantly recreated if we're using pooled elements.  This gives us a way to safely select and preserve states for our elements when scrolling

			public SelectionData(ISelectable selectableObject, FrameworkElement selectionGroupContainer)
			{
				SelectableObject = selectableObject;
				SelectionGroupContainer = selectionGroupContainer;
			}
		}

		public bool AllowLasso
		{
			get { return (bool)GetValue(AllowLassoProperty); }
			set { SetValue(AllowLassoProperty, value); }
		}

		#endregion Public Methods

		#region Dependency Properties

		public static readonly DependencyProperty SelectionTrackerProperty = DependencyProperty.RegisterAttached(
		  "SelectionTracker", // property name
		  typeof(SelectionTracker), // property type
		  typeof(SelectionTracker), // property owner type

		  new UIPropertyMetadata(null)
		);

		public static readonly DependencyProperty SelectionObjectProperty = DependencyProperty.RegisterAttached(
		  "SelectionObject", // property name
		  typeof(ISelectable), // property type
		  typeof(SelectionTracker), // property owner type

		  new UIPropertyMetadata(null, SelectionObjectPropertyChanged)
		);

		public static readonly DependencyProperty IgnoreCtrlClickProperty = DependencyProperty.RegisterAttached(
			"IgnoreCtrlClick", // property name
			typeof(bool), // property type
			typeof(SelectionTracker)
		);

		public static readonly DependencyProperty IsSelectionGroupContainerProperty = DependencyProperty.RegisterAttached(
		  "IsSelectionGroupContainer", // property name
		  typeof(bool), // property type
		  typeof(SelectionTracker), // property owner type

		  new UIPropertyMetadata(false)
		);

		public static readonly DependencyProperty AllowLassoProperty = DependencyProperty.Register(
		  "AllowLasso", // property name
		  typeof(bool), // property type
		  typeof(SelectionTracker), // property owner type

		  new FrameworkPropertyMetadata(true)
		);

		public static bool GetIgnoreCtrlClick(DependencyObject obj)
		{
			return (bool)obj.GetValue(IgnoreCtrlClickProperty);
		}

		public static void SetIgnoreCtrlClick(DependencyObject obj, bool value)
		{
			obj.SetValue(IgnoreCtrlClickProperty, value);
		}

		public static bool GetIsSelectionGroupContainer(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsSelectionGroupContainerProperty);
		}

		public static void SetIsSelectionGroupContainer(DependencyObject obj, bool value)
		{
			obj.SetValue(IsSelectionGroupContainerProperty, value);
		}
			
		#endregion Dependency Properties		
	}
}

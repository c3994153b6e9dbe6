/*
 * Code-behind for a control with a left slider, a right slider and increment/decrement buttons,
 * with its settings exposed as dependency properties for XAML binding. A slider drag or button
 * press (between mouse capture and release), an Up/Down key press with its release, and a single
 * wheel notch each wrap their value changes in BeginAdjustmentSequence and EndAdjustmentSequence.
 * These two methods snapshot LeftValue and RightValue and report each side's change to the bound
 * IAdjustmentSequence. The open-sequence token is the shared state that keeps starts and ends
 * paired. After an interaction, SliderEvent receives a key made of an input-kind prefix and a
 * direction name. Key and wheel handling depend on the control holding keyboard focus, which a
 * preview mouse press gives it.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
	/// <summary>
	/// Interaction logic for BinauralAdjustmentSlider.xaml
	/// </summary>
	public partial class BinauralAdjustmentSlider : UserControl
	{
		/// <summary>
		/// SliderEvent receives a data-tracking key such as the Drag prefix followed by an
		/// AdjustmentChange name. Subscribers are optional, and every raise site checks for them
		/// first.
		/// </summary>
		public delegate void DataTrackingSliderEventHandler(string dataTrackingKey);
		public event DataTrackingSliderEventHandler SliderEvent;

		public BinauralAdjustmentSlider()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Input-kind prefixes for SliderEvent keys; the colon separates the kind from the
		/// direction name appended at each raise site.
		/// </summary>
		private static readonly string _dataTracking_Click = "Click:";
		private static readonly string _dataTracking_Drag = "Drag:";
		private static readonly string _dataTracking_MouseWheel = "MouseWheel:";
		private static readonly string _dataTracking_Keyboard = "Keyboard:";

		#region Public Properties

		/// <summary>
		/// The default "BinauralUp" is the same text the click handler compares against the
		/// button's Name. That comparison reads Name, not this property.
		/// </summary>
		public static readonly DependencyProperty UpArrowAutomationIdProperty =
			DependencyProperty.Register("UpArrowAutomationId", typeof(string), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata("BinauralUp"));
		/// <summary>
		/// The automation id to assign to the Up arrow image.
		/// </summary>
		public string UpArrowAutomationId
		{
			get => (string)GetValue(UpArrowAutomationIdProperty);
			set => SetValue(UpArrowAutomationIdProperty, value);
		}

		public static readonly DependencyProperty DownArrowAutomationIdProperty =
			DependencyProperty.Register("DownArrowAutomationId", typeof(string), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata("BinauralDown"));
		/// <summary>
		/// The automation id to assign to the Down arrow image.
		/// </summary>
		public string DownArrowAutomationId
		{
			get => (string)GetValue(DownArrowAutomationIdProperty);
			set => SetValue(DownArrowAutomationIdProperty, value);
		}

		public static readonly DependencyProperty RightThumbTextProperty = DependencyProperty.Register(
		    "RightThumbText", typeof(string), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(string.Empty));

		public string RightThumbText
		{
			get => (string)GetValue(RightThumbTextProperty);
			set => SetValue(RightThumbTextProperty, value);
		}

		public static readonly DependencyProperty LeftThumbTextProperty = DependencyProperty.Register(
		    "LeftThumbText", typeof(string), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(string.Empty));

		public string LeftThumbText
		{
			get => (string)GetValue(LeftThumbTextProperty);
			set => SetValue(LeftThumbTextProperty, value);
		}

		/// <summary>
		/// RightValue and LeftValue are the two values the adjustment sequence snapshots at its
		/// start and compares at its end.
		/// </summary>
		public static readonly DependencyProperty RightValueProperty =
			DependencyProperty.Register("RightValue", typeof(double), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(15.0));
		/// <summary>
		/// The value associated with the right side of the slider.
		/// </summary>
		public double RightValue
		{
			get => (double)GetValue(RightValueProperty);
			set => SetValue(RightValueProperty, value);
		}

		public static readonly DependencyProperty LeftValueProperty =
			DependencyProperty.Register("LeftValue", typeof(double), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(10.0));
		/// <summary>
		/// The value associated with the left side of the slider.
		/// </summary>
		public double LeftValue
		{
			get => (double)GetValue(LeftValueProperty);
			set => SetValue(LeftValueProperty, value);
		}

		public static readonly DependencyProperty LeftMinimumProperty =
			DependencyProperty.Register("LeftMinimum", typeof(double), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(0.0));
		/// <summary>
		/// The minimum value for the left side of the slider.
		/// </summary>
		public double LeftMinimum
		{
			get => (double)GetValue(LeftMinimumProperty);
			set => SetValue(LeftMinimumProperty, value);
		}

		public static readonly DependencyProperty LeftMaximumProperty =
			DependencyProperty.Register("LeftMaximum", typeof(double), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(50.0));
		/// <summary>
		/// The maximum value for the left side of the slider.
		/// </summary>
		public double LeftMaximum
		{
			get => (double)GetValue(LeftMaximumProperty);
			set => SetValue(LeftMaximumProperty, value);
		}

		public static readonly DependencyProperty LeftSelectionStartProperty =
			DependencyProperty.Register("LeftSelectionStart", typeof(double), typeof(BinauralAdjustmentSlider), new UIPropertyMetadata(10.0));
		/// <summary>
		/// The value associated with the start of the selection for the left side of the slider.
		/// </summary>
		public double LeftSelectionStart
		{
			get => (double)GetValue(LeftSelectionStartProperty);
			set => SetValue(LeftSelectionStartProperty, value);
		}

		public static readonly DependencyProperty LeftSelectionEndProperty =
			DependencyProperty.Register("LeftSelectionEnd", typeof(double), typeof(BinauralAdjustmentSlider), new UIPropertyMetadata(30.0));
		/// <summary>
		/// The value associated with the end of the selection for the left side of the slider.
		/// </summary>
		public double LeftSelectionEnd
		{
			get => (double)GetValue(LeftSelectionEndProperty);
			set => SetValue(LeftSelectionEndProperty, value);
		}

		public static readonly DependencyProperty RightMinimumProperty =
			DependencyProperty.Register("RightMinimum", typeof(double), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(0.0));
		/// <summary>
		/// The minimum value for the right side of the slider.
		/// </summary>
		public double RightMinimum
		{
			get => (double)GetValue(RightMinimumProperty);
			set => SetValue(RightMinimumProperty, value);
		}

		public static readonly DependencyProperty RightMaximumProperty =
			DependencyProperty.Register("RightMaximum", typeof(double), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(50.0));
		/// <summary>
		/// The maximum value for the right side of the slider.
		/// </summary>
		public double RightMaximum
		{
			get => (double)GetValue(RightMaximumProperty);
			set => SetValue(RightMaximumProperty, value);
		}

		public static readonly DependencyProperty RightSelectionStartProperty =
			DependencyProperty.Register("RightSelectionStart", typeof(double), typeof(BinauralAdjustmentSlider), new UIPropertyMetadata(0.0));
		/// <summary>
		/// The value associated with the start of the selection for the right side of the slider.
		/// </summary>
		public double RightSelectionStart
		{
			get => (double)GetValue(RightSelectionStartProperty);
			set => SetValue(RightSelectionStartProperty, value);
		}

		public static readonly DependencyProperty RightSelectionEndProperty =
			DependencyProperty.Register("RightSelectionEnd", typeof(double), typeof(BinauralAdjustmentSlider), new UIPropertyMetadata(30.0));
		/// <summary>
		/// The value associated with the end of the selection for the right side of the slider.
		/// </summary>
		public double RightSelectionEnd
		{
			get => (double)GetValue(RightSelectionEndProperty);
			set => SetValue(RightSelectionEndProperty, value);
		}

		public static readonly DependencyProperty IsLeftEnabledProperty =
			DependencyProperty.Register("IsLeftEnabled", typeof(bool), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(true));
		/// <summary>
		/// Whether or not the left side of the slider is enabled for interactions.
		/// </summary>
		public bool IsLeftEnabled
		{
			get => (bool)GetValue(IsLeftEnabledProperty);
			set => SetValue(IsLeftEnabledProperty, value);
		}

		public static readonly DependencyProperty IsRightEnabledProperty =
			DependencyProperty.Register("IsRightEnabled", typeof(bool), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(true));
		/// <summary>
		/// Whether or not the right side of the slider is enabled for interactions.
		/// </summary>
		public bool IsRightEnabled
		{
			get => (bool)GetValue(IsRightEnabledProperty);
			set => SetValue(IsRightEnabledProperty, value);
		}

		public static readonly DependencyProperty LeftToolTipTextProperty =
			DependencyProperty.Register("LeftToolTipText", typeof(string), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(string.Empty));
		/// <summary>
		/// The tool tip text for the left slider.
		/// </summary>
		public string LeftToolTipText
		{
			get => (string)GetValue(LeftToolTipTextProperty);
			set => SetValue(LeftToolTipTextProperty, value);
		}

		public static readonly DependencyProperty RightToolTipTextProperty =
			DependencyProperty.Register("RightToolTipText", typeof(string), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(string.Empty));
		/// <summary>
		/// The tool tip text for the right slider.
		/// </summary>
		public string RightToolTipText
		{
			get => (string)GetValue(RightToolTipTextProperty);
			set => SetValue(RightToolTipTextProperty, value);
		}

		/// <summary>
		/// Defaults to Binaural. The changed callback forwards to an instance hook, so derived
		/// classes can react without registering their own metadata. CurrentSide also decides
		/// whether CROS mirroring happens after a drag and which sliders Home and End move.
		/// </summary>
		public static readonly DependencyProperty CurrentSideProperty =
			DependencyProperty.Register("CurrentSide", typeof(FittingSide), typeof(BinauralAdjustmentSlider),
				new FrameworkPropertyMetadata(FittingSide.Binaural, OnCurrentSideChanged));
		/// <summary>
		/// The currently selected side and whether adjustments are being mirrored or not.
		/// </summary>
		public FittingSide CurrentSide
		{
			get => (FittingSide)GetValue(CurrentSideProperty);
			set => SetValue(CurrentSideProperty, value);
		}

		private static void OnCurrentSideChanged(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			((BinauralAdjustmentSlider)d).OnCurrentSideChanged(e);
		}

		/// <summary>
		/// Does nothing in this class; a derived class may override it to react to side changes.
		/// </summary>
		protected virtual void OnCurrentSideChanged(DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// The Up key and positive wheel deltas execute this command with a null parameter; its
		/// changed callback only forwards to an empty virtual hook.
		/// </summary>
		public static readonly DependencyProperty IncrementCommandProperty =
			DependencyProperty.Register("IncrementCommand", typeof(ICommand), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(null, OnIncrementCommandChanged));
		/// <summary>
		/// The command to be executed when incrementing the shred adjustment element.
		/// </summary>
		public ICommand IncrementCommand
		{
			get => (ICommand)GetValue(IncrementCommandProperty);
			set => SetValue(IncrementCommandProperty, value);
		}

		private static void OnIncrementCommandChanged(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			((BinauralAdjustmentSlider)d).OnIncrementCommandChanged(e);
		}

		protected virtual void OnIncrementCommandChanged(DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// The Down key and wheel deltas of zero or below execute this command. Unlike
		/// IncrementCommand, it registers no changed callback.
		/// </summary>
		public static readonly DependencyProperty DecrementCommandProperty =
			DependencyProperty.Register("DecrementCommand", typeof(ICommand), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// The command to be executed when decrementing the shred adjustment element.
		/// </summary>
		public ICommand DecrementCommand
		{
			get => (ICommand)GetValue(DecrementCommandProperty);
			set => SetValue(DecrementCommandProperty, value);
		}
		public static readonly DependencyProperty IncrementToolTipTextProperty =
			DependencyProperty.Register("IncrementToolTipText", typeof(string), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(string.Empty));
		/// <summary>
		/// The tool tip text for the increment arrow.
		/// </summary>
		public string IncrementToolTipText
		{
			get => (string)GetValue(IncrementToolTipTextProperty);
			set => SetValue(IncrementToolTipTextProperty, value);
		}

		public static readonly DependencyProperty DecrementToolTipTextProperty =
			DependencyProperty.Register("DecrementToolTipText", typeof(string), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(string.Empty));
		/// <summary>
		/// The tool tip text for the decrement arrow.
		/// </summary>
		public string DecrementToolTipText
		{
			get => (string)GetValue(DecrementToolTipTextProperty);
			set => SetValue(DecrementToolTipTextProperty, value);
		}

		/// <summary>
		/// While this is null, BeginAdjustmentSequence and EndAdjustmentSequence do nothing, so no
		/// before-values are snapshotted and nothing is recorded.
		/// </summary>
		public static readonly DependencyProperty AdjustmentSequenceProperty =
			DependencyProperty.Register("AdjustmentSequence", typeof(IAdjustmentSequence), typeof(BinauralAdjustmentSlider), new UIPropertyMetadata());
		/// <summary>
		/// The adjustment sequence that adjustments made to the sliders and buttons are captured in.
		/// </summary>
		public IAdjustmentSequence AdjustmentSequence
		{
			get => (IAdjustmentSequence)GetValue(AdjustmentSequenceProperty);
			set => SetValue(AdjustmentSequenceProperty, value);
		}

		public static readonly DependencyProperty IsDirectionReversedProperty =
			DependencyProperty.Register("IsDirectionReversed", typeof(bool), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(false));
		/// <summary>
		/// Whether or not the direction of the slider and increment/decrement buttons are reversed.
		/// </summary>
		public bool IsDirectionReversed
		{
			get => (bool)GetValue(IsDirectionReversedProperty);
			set => SetValue(IsDirectionReversedProperty, value);
		}

		/// <summary>
		/// The Inherits option lets the value flow down the element tree from an ancestor that sets
		/// it. The slider handlers read the transmitter side through CrosProperties instead.
		/// </summary>
		public static readonly DependencyProperty CrosTransmitterSideProperty =
			DependencyProperty.Register("CrosTransmitterSide", typeof(FittingSide), typeof(BinauralAdjustmentSlider), new FrameworkPropertyMetadata(FittingSide.None,
				FrameworkPropertyMetadataOptions.Inherits));
		public FittingSide CrosTransmitterSide
		{
			get => (FittingSide)GetValue(CrosTransmitterSideProperty);
			set => SetValue(CrosTransmitterSideProperty, value);
		}

		#endregion Public Properties

		#region Private Fields

		/// <summary>
		/// Token returned by IAdjustmentSequence.BeginAdjustmentSequence. A non-null token means a
		/// sequence is open, which stops a second Begin from restarting it and turns a second End
		/// into a no-op.
		/// </summary>
		private object _CurrentAdjustmentSequence = null;
		/// <summary>
		/// Snapshots taken when a sequence opens. They are not cleared when it ends, so direction
		/// strings computed after EndAdjustmentSequence still compare against them.
		/// </summary>
		private double _LeftValueBeforeAdjustmentSequence;
		private double _RightValueBeforeAdjustmentSequence;

		/// <summary>
		/// Set by Up or Down key presses so OnKeyUp knows a keyboard-started sequence needs
		/// closing; NoChange means none is pending.
		/// </summary>
		private AdjustmentChange _adjustmentInProgress;

		#endregion

		#region Private Methods

		#region Initiate Adjustments

		/// <summary>
		/// Opens a sequence only when one is bound and none is open, so repeated calls keep the
		/// first snapshot. Pressing Up three times from LeftValue 10 keeps the before-value at 10
		/// until the sequence ends.
		/// </summary>
		private void BeginAdjustmentSequence()
		{
			if (AdjustmentSequence != null && _CurrentAdjustmentSequence == null)
			{
				_LeftValueBeforeAdjustmentSequence = LeftValue;
				_RightValueBeforeAdjustmentSequence = RightValue;

				_CurrentAdjustmentSequence = AdjustmentSequence.BeginAdjustmentSequence();
			}
		}

		private void EndAdjustmentSequence()
		{
			if (AdjustmentSequence != null && _CurrentAdjustmentSequence != null)
			{
				// Reports the right side's change first, then the left, each comparing its
				// snapshot with the current value. RightValue 15 before and 15 after gives
				// NoChange for the right side.
				AdjustmentSequence.EndAdjustmentSequence(_CurrentAdjustmentSequence, DetermineAdjustmentChange(_RightValueBeforeAdjustmentSequence, RightValue), DetermineAdjustmentChange(_LeftValueBeforeAdjustmentSequence, LeftValue));
				// Clearing the token lets the next interaction open a fresh sequence.
				_CurrentAdjustmentSequence = null;
			}
		}

		/// <summary>
		/// Any comparison involving NaN is false, so NaN on either side, like equal values, falls
		/// through to NoChange.
		/// </summary>
		private AdjustmentChange DetermineAdjustmentChange(double valueBeforeChange, double valueAfterChange)
		{
			if (valueAfterChange > valueBeforeChange)
				return AdjustmentChange.Decrease;
			else if (valueAfterChange < valueBeforeChange)
				return AdjustmentChange.Increase;

			return AdjustmentChange.NoChange;
		}

		#endregion Initiate Adjustments

		#region Adjustment Events

		#region Slider Events

		/// <summary>
		/// Capture begins when the slider is pressed, so the sequence stays open for the whole
		/// drag.
		/// </summary>
		private void LeftSideSlider_GotMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
		{
			BeginAdjustmentSequence();
		}

		private void LeftSideSlider_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// A transmitter side counts only while CurrentSide is Binaural; for a single side the
			// mirroring below is skipped.
			FittingSide transmitterSide = CrosProperties.GetCrosVisibilityRulesTransmitterSide(this);
			if (CurrentSide != FittingSide.Binaural)
				transmitterSide = FittingSide.None;

			// The copy happens before EndAdjustmentSequence, so the mirrored side's new value is
			// part of the change reported for that side.
			if (transmitterSide == FittingSide.Right)
				this.RightValue = this.LeftValue;
			else if (transmitterSide == FittingSide.Left)
				System.Windows.MessageBox.Show("Testing adjustments on transmitter side not allowed");

			EndAdjustmentSequence();

			// The direction is computed after the sequence closes, from the before-values still
			// held in the snapshot fields.
			if (SliderEvent != null)
			{
				string direction = GetAdjustmentChangeDirectionAsInvariantString();
				this.SliderEvent.Invoke(_dataTracking_Drag + direction);
			}
		}

		private void RightSideSlider_GotMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
		{
			BeginAdjustmentSequence();
		}

		private void RightSideSlider_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Mirror image of the left handler: a left transmitter takes the right slider's value.
			FittingSide transmitterSide = CrosProperties.GetCrosVisibilityRulesTransmitterSide(this);
			if (CurrentSide != FittingSide.Binaural)
				transmitterSide = FittingSide.None;

			if (transmitterSide == FittingSide.Left)
				this.LeftValue = this.RightValue;
			else if (transmitterSide == FittingSide.Right)
				System.Windows.MessageBox.Show("Testing adjustments on transmitter side not allowed");

			EndAdjustmentSequence();

			if (SliderEvent != null)
			{
				string direction = GetAdjustmentChangeDirectionAsInvariantString();
				this.SliderEvent.Invoke(_dataTracking_Drag + direction);
			}
		}

		#endregion Slider Events

		#region Button Events

		/// <summary>
		/// Capture on an arrow button opens a sequence that stays open until capture is released,
		/// covering whatever changes happen meanwhile.
		/// </summary>
		private void UpDownButton_GotMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
		{
			BeginAdjustmentSequence();
		}

		private void UpDownButton_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
		{
			EndAdjustmentSequence();

			if (SliderEvent != null)
			{
				// Unlike drags, the reported direction comes from which button was pressed, not
				// from comparing values. A sender that is not a GraphicButton, or has another
				// Name, reports NoChange.
				AdjustmentChange buttonClicked = AdjustmentChange.NoChange;

				if (sender is GraphicButton button)
				{
					if (button.Name == "BinauralDown")
						buttonClicked = AdjustmentChange.Decrease;
					else if (button.Name == "BinauralUp")
						buttonClicked = AdjustmentChange.Increase;
				}

				SliderEvent.Invoke(_dataTracking_Click + buttonClicked.ToString());
			}
		}

		#endregion Button Events

		/// <summary>
		/// The right side takes priority. The left side's direction is used only when the right
		/// side did not change, so a drag that moved only the left slider reports the left side's
		/// result.
		/// </summary>
		private string GetAdjustmentChangeDirectionAsInvariantString()
		{
			AdjustmentChange direction = DetermineAdjustmentChange(_RightValueBeforeAdjustmentSequence, RightValue);
			if (direction != AdjustmentChange.NoChange)
			{
				return direction.ToString();
			}

			return DetermineAdjustmentChange(_LeftValueBeforeAdjustmentSequence, LeftValue).ToString();
		}

		#endregion Adjustment Events

		#region Movement Key Actions

		/// <summary>
		/// Up and Down act only when the matching command exists and CanExecute returns true;
		/// otherwise the key stays unhandled. Home and End always act and mark the key handled.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Up:
					//  increment
					if (IncrementCommand != null && IncrementCommand.CanExecute(null))
					{
						// Recorded before the command runs so the matching key release closes the
						// sequence opened here.
						_adjustmentInProgress = AdjustmentChange.Increase;

						// With key auto-repeat, each repeated KeyDown executes the command again,
						// while the sequence opened by the first press is kept.
						BeginAdjustmentSequence();

						IncrementCommand.Execute(null);

						e.Handled = true;

						SliderEvent?.Invoke(_dataTracking_Keyboard + AdjustmentChange.Increase.ToString());
					}
					break;

				case Key.Down:
					//  decrement
					if (DecrementCommand != null && DecrementCommand.CanExecute(null))
					{
						_adjustmentInProgress = AdjustmentChange.Decrease;

						BeginAdjustmentSequence();

						DecrementCommand.Execute(null);

						e.Handled = true;

						if (SliderEvent != null)
						{
							SliderEvent.Invoke(_dataTracking_Keyboard + AdjustmentChange.Decrease.ToString());
						}
					}
					break;

				// Home and End assign values directly instead of using the commands and open no
				// sequence, so OnKeyUp has nothing to close for them. The limits are read from the
				// named slider controls, not from the LeftMinimum or RightMinimum properties.
				case Key.Home:
					//  min adjustment
					MoveSlidersToValue(this.RightSideSlider.Minimum, this.LeftSideSlider.Minimum);
					e.Handled = true;

					if (SliderEvent != null)
					{
						SliderEvent.Invoke(_dataTracking_Keyboard + AdjustmentChange.Increase.ToString());
					}
					break;

				case Key.End:
					//  max adjustment
					MoveSlidersToValue(this.RightSideSlider.Maximum, this.LeftSideSlider.Maximum);
					e.Handled = true;

					if (SliderEvent != null)
					{
						SliderEvent.Invoke(_dataTracking_Keyboard + AdjustmentChange.Decrease.ToString());
					}
					break;
			}

			// The base method runs for every key, whether or not it was handled above.
			base.OnKeyDown(e);
		}

		/// <summary>
		/// Move sliders to the supplied position(s) if their side corresponds with current binaural level.
		/// </summary>
		private void MoveSlidersToValue(double rightValue, double leftValue)
		{
			if (CurrentSide.IsSideIncluded(FittingSide.Right))
			{
				this.RightValue = rightValue;
			}

			if (CurrentSide.IsSideIncluded(FittingSide.Left))
			{
				this.LeftValue = leftValue;
			}
		}

		/// <summary>
		/// A release closes the sequence only when Up or Down started one. The flag is then reset,
		/// so later releases do nothing.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			if (_adjustmentInProgress != AdjustmentChange.NoChange)
			{
				EndAdjustmentSequence();
			}

			_adjustmentInProgress = AdjustmentChange.NoChange;

			base.OnKeyUp(e);
		}

		#endregion Movement Key Actions

		#region Movement Wheel Actions

		/// <summary>
		/// Acts only when this control itself has focus, which OnPreviewMouseDown gives it. A
		/// positive Delta picks IncrementCommand; zero or a negative Delta picks DecrementCommand.
		/// </summary>
		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			if (this.IsFocused)
			{
				ICommand command = (e.Delta > 0) ? IncrementCommand : DecrementCommand;

				if (command != null)
				{
					// Each notch is opened, executed and closed in one step, so when no sequence
					// was already open it is recorded as its own sequence.
					BeginAdjustmentSequence();

					command.Execute(null);

					EndAdjustmentSequence();

					if (SliderEvent != null)
					{
						string direction = GetAdjustmentChangeDirectionAsInvariantString();
						this.SliderEvent.Invoke(_dataTracking_MouseWheel + direction);
					}
				}

				// Handled is set even when the chosen command is null, so the wheel event does not
				// bubble on to ancestor handlers while the control has focus.
				e.Handled = true;
			}

			base.OnMouseWheel(e);
		}

		#endregion Movement Wheel Actions

		#region Misc Actions

		/// <summary>
		/// The tunnelling preview reaches this control before its child sliders and buttons get the
		/// press, so focus moves here first.
		/// </summary>
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			Focus();
			//	ensures the user control recieves keyboard input
			base.OnPreviewMouseDown(e);
		}

		#endregion Misc Actions

		#endregion Private Methods
	}
}

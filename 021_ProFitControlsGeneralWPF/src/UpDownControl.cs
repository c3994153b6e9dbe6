/*
 * Provides a templated stepping control that turns Up/Down and PageUp/PageDown keys, mouse-wheel
 * notches and two template repeat buttons into an increment and a decrement PreviewableCommand.
 * The commands are attached to the template buttons through
 * PreviewableCommand.SetPreviewableCommand, both when a command property changes and again when
 * the template is applied. Input calls BeginAdjustmentSequence, which raises an activate routed
 * event and opens one sequence on the bound IAdjustmentSequence. EndAdjustmentSequence closes that
 * sequence, reporting the change for each side and raising the matching deactivate event. Three
 * private fields carry state between these calls: the direction in progress, the open sequence
 * token and a flag that pairs a deactivate with an earlier activate.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// The template must name its two buttons with these exact strings, because IncrementControl
    /// and DecrementControl look the buttons up by these names and get null when a part is absent.
    /// </summary>
    [TemplatePart(Name = "PART_IncrementRepeatButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DecrementRepeatButton", Type = typeof(ButtonBase))]
    public class UpDownControl : System.Windows.Controls.Control
    {
        /// <summary>
        /// When true, a mouse press on the control focuses the control itself, so that later arrow
        /// keys reach OnKeyDown here.
        /// </summary>
        public static readonly DependencyProperty LocallyFocusableProperty =
            DependencyProperty.Register("LocallyFocusable", typeof(bool), typeof(UpDownControl), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty UpButtonStyleProperty =
            DependencyProperty.Register("UpButtonStyle", typeof(Style), typeof(UpDownControl), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty DownButtonStyleProperty =
            DependencyProperty.Register("DownButtonStyle", typeof(Style), typeof(UpDownControl), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The change callbacks pass the new command straight to the matching template button, so
        /// the button and the keyboard path run the same command.
        /// </summary>
        public static readonly DependencyProperty IncrementCommandProperty =
            DependencyProperty.Register("IncrementCommand", typeof(PreviewableCommand), typeof(UpDownControl), new FrameworkPropertyMetadata(null, OnIncrementCommandChanged));
        public static readonly DependencyProperty DecrementCommandProperty =
            DependencyProperty.Register("DecrementCommand", typeof(PreviewableCommand), typeof(UpDownControl), new FrameworkPropertyMetadata(null, OnDecrementCommandChanged));

        /// <summary>
        /// Decides which sides EndAdjustmentSequence reports as changed; with the default
        /// Undefined, both sides are reported as NoChange.
        /// </summary>
        public static readonly DependencyProperty AdjustmentSideProperty =
            DependencyProperty.Register("AdjustmentSide", typeof(FittingSide), typeof(UpDownControl), new FrameworkPropertyMetadata(FittingSide.Undefined));
        /// <summary>
        /// Optional; while it is null, no sequence is opened or closed, and EndAdjustmentSequence
        /// raises no deactivate event.
        /// </summary>
        public static readonly DependencyProperty AdjustmentSequenceProperty =
            DependencyProperty.Register("AdjustmentSequence", typeof(IAdjustmentSequence), typeof(UpDownControl), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The events bubble, so ancestors can observe the start and end of a step without a handle
        /// on this control.
        /// </summary>
        public static readonly RoutedEvent IncrementActivateEvent = EventManager.RegisterRoutedEvent("IncrementActivate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UpDownControl));
        public static readonly RoutedEvent IncrementDeactivateEvent = EventManager.RegisterRoutedEvent("IncrementDeactivate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UpDownControl));
        public static readonly RoutedEvent DecrementActivateEvent = EventManager.RegisterRoutedEvent("DecrementActivate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UpDownControl));
        public static readonly RoutedEvent DecrementDeactivateEvent = EventManager.RegisterRoutedEvent("DecrementDeactivate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UpDownControl));

        /// <summary>
        /// The Disabled events are raised only through their public Raise methods; the input
        /// handlers in this class never raise them.
        /// </summary>
        public static readonly RoutedEvent IncrementDisabledEvent = EventManager.RegisterRoutedEvent("IncrementDisabled", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UpDownControl));
        public static readonly RoutedEvent DecrementDisabledEvent = EventManager.RegisterRoutedEvent("DecrementDisabled", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UpDownControl));

        public UpDownControl()
        {
            // With KeyboardNavigationMode.Once, Tab enters the control and its repeat buttons as a
            // single stop instead of visiting each button.
            SetValue(KeyboardNavigation.TabNavigationProperty, KeyboardNavigationMode.Once);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                // PageUp is handled exactly like Up, a single command step, not a larger jump.
                case Key.PageUp:
                case Key.Up:
                    if (IncrementCommand != null)
                    {
                        // The key is marked handled whenever a command is bound, even when
                        // CanExecute is false, so the arrow key does not travel on to parent
                        // elements.
                        e.Handled = true;

                        if (IncrementCommand.BasicCommand.CanExecute(null))
                        {
                            // A held key sends repeated KeyDown events; only the first press
                            // begins a sequence, each repeat executes the command again, and the
                            // whole hold stays one sequence until KeyUp.
                            if (!e.IsRepeat)
                            {
                                BeginAdjustmentSequence(AdjustmentChange.Increase);
                            }

                            IncrementCommand.BasicCommand.Execute(null);
                        }
                    }
                    break;
                case Key.PageDown:
                case Key.Down:
                    if (DecrementCommand != null)
                    {
                        e.Handled = true;

                        if (DecrementCommand.BasicCommand.CanExecute(null))
                        {
                            if (!e.IsRepeat)
                            {
                                BeginAdjustmentSequence(AdjustmentChange.Decrease);
                            }

                            DecrementCommand.BasicCommand.Execute(null);
                        }
                    }
                    break;
            }

            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Any key release ends the open sequence, not only the arrow keys.
            if (_adjustmentInProgress != AdjustmentChange.NoChange)
            {
                EndAdjustmentSequence();
            }

            // Reset here as well because EndAdjustmentSequence resets the direction only when an
            // AdjustmentSequence is bound.
            _adjustmentInProgress = AdjustmentChange.NoChange;

            base.OnKeyUp(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Delta above zero steps up; a zero or negative delta takes the decrement branch.
            if (e.Delta > 0)
            {
                if (IncrementCommand == null || IncrementCommand.BasicCommand.CanExecute(null))
                {
                    // Each wheel notch is a complete sequence: begin, one execution, then end, so
                    // no KeyUp is needed to close it.
                    BeginAdjustmentSequence(AdjustmentChange.Increase);
                    // As in the key path, CanExecute is checked here, but the sequence and events
                    // are raised even when the command is null.
                    IncrementCommand?.BasicCommand.Execute(null);
                    EndAdjustmentSequence();
                }
            }
            else
            {
                if (DecrementCommand == null || DecrementCommand.BasicCommand.CanExecute(null))
                {
                    BeginAdjustmentSequence(AdjustmentChange.Decrease);
                    DecrementCommand?.BasicCommand.Execute(null);
                    EndAdjustmentSequence();
                }
            }

            // Marked handled even when nothing executed, so a parent scroll viewer does not also
            // scroll on the same wheel turn.
            e.Handled = true;

            base.OnMouseWheel(e);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Calling Focus in the preview phase puts keyboard focus on the control before the
            // template buttons handle the press.
            if (LocallyFocusable)
            {
                Focus();
            }

            base.OnPreviewMouseDown(e);
        }

        public bool LocallyFocusable
        {
            get { return (bool)GetValue(LocallyFocusableProperty); }
            set { SetValue(LocallyFocusableProperty, value); }
        }

        public Style UpButtonStyle
        {
            get { return (Style)GetValue(UpButtonStyleProperty); }
            set { SetValue(UpButtonStyleProperty, value); }
        }

        public Style DownButtonStyle
        {
            get { return (Style)GetValue(DownButtonStyleProperty); }
            set { SetValue(DownButtonStyleProperty, value); }
        }

        public PreviewableCommand IncrementCommand
        {
            get { return (PreviewableCommand)GetValue(IncrementCommandProperty); }
            set { SetValue(IncrementCommandProperty, value); }
        }

        private static void OnIncrementCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UpDownControl)d).OnIncrementCommandChanged(e);
        }

        /// <summary>
        /// Virtual so that derived controls can react to a new increment command; the base version
        /// only re-attaches it to the increment button.
        /// </summary>
        protected virtual void OnIncrementCommandChanged(DependencyPropertyChangedEventArgs e)
        {
            PreviewableCommand.SetPreviewableCommand(IncrementControl, e.NewValue as PreviewableCommand);
        }

        public PreviewableCommand DecrementCommand
        {
            get { return (PreviewableCommand)GetValue(DecrementCommandProperty); }
            set { SetValue(DecrementCommandProperty, value); }
        }

        private static void OnDecrementCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UpDownControl)d).OnDecrementCommandChanged(e);
        }

        protected virtual void OnDecrementCommandChanged(DependencyPropertyChangedEventArgs e)
        {
            PreviewableCommand.SetPreviewableCommand(DecrementControl, (PreviewableCommand)e.NewValue);
        }

        public FittingSide AdjustmentSide
        {
            get { return (FittingSide)GetValue(AdjustmentSideProperty); }
            set { SetValue(AdjustmentSideProperty, value); }
        }

        public IAdjustmentSequence AdjustmentSequence
        {
            get { return (IAdjustmentSequence)GetValue(AdjustmentSequenceProperty); }
            set { SetValue(AdjustmentSequenceProperty, value); }
        }

        public event RoutedEventHandler IncrementActivate
        {
            add { AddHandler(UpDownControl.IncrementActivateEvent, value); }
            remove { RemoveHandler(UpDownControl.IncrementActivateEvent, value); }
        }

        /// <summary>
        /// When the increment button is enabled, sets the activate flag and returns the args of the
        /// raised event; otherwise it raises nothing, leaves the flag alone and returns fresh args
        /// with no RoutedEvent set.
        /// </summary>
        public RoutedEventArgs RaiseIncrementActivateEvent()
        {
            if (IncrementControl.IsEnabled)
            {
                _activateTransaction = true;

                return RaiseIncrementActivateEvent(this);
            }

            return new();
        }

        /// <summary>
        /// Returns null for a null target; otherwise it builds the args, raises them on the target
        /// through RoutedEventHelper and returns them so the caller can read Handled.
        /// </summary>
        internal static RoutedEventArgs RaiseIncrementActivateEvent(UIElement target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs e = new()
            {
                RoutedEvent = UpDownControl.IncrementActivateEvent
            };
            RoutedEventHelper.RaiseEvent(target, e);

            return e;
        }

        public event RoutedEventHandler IncrementDeactivate
        {
            add { AddHandler(UpDownControl.IncrementDeactivateEvent, value); }
            remove { RemoveHandler(UpDownControl.IncrementDeactivateEvent, value); }
        }

        /// <summary>
        /// Raises the deactivate event only after an activate has set the flag, and clears the
        /// flag, so a second call in a row returns empty args. Increment and decrement share this
        /// one flag.
        /// </summary>
        public RoutedEventArgs RaiseIncrementDeactivateEvent()
        {
            if (_activateTransaction.HasValue)
            {
                _activateTransaction = null;

                return RaiseIncrementDeactivateEvent(this);
            }

            return new();
        }

        internal static RoutedEventArgs RaiseIncrementDeactivateEvent(UIElement target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs e = new()
            {
                RoutedEvent = UpDownControl.IncrementDeactivateEvent
            };
            RoutedEventHelper.RaiseEvent(target, e);

            return e;
        }

        public event RoutedEventHandler DecrementActivate
        {
            add { AddHandler(UpDownControl.DecrementActivateEvent, value); }
            remove { RemoveHandler(UpDownControl.DecrementActivateEvent, value); }
        }

        /// <summary>
        /// Works like RaiseIncrementActivateEvent but checks the decrement button's IsEnabled and
        /// raises DecrementActivate.
        /// </summary>
        public RoutedEventArgs RaiseDecrementActivateEvent()
        {
            if (DecrementControl.IsEnabled)
            {
                _activateTransaction = true;

                return RaiseDecrementActivateEvent(this);
            }

            return new();
        }

        internal static RoutedEventArgs RaiseDecrementActivateEvent(UIElement target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs e = new()
            {
                RoutedEvent = UpDownControl.DecrementActivateEvent
            };
            RoutedEventHelper.RaiseEvent(target, e);

            return e;
        }

        public event RoutedEventHandler DecrementDeactivate
        {
            add { AddHandler(UpDownControl.DecrementDeactivateEvent, value); }
            remove { RemoveHandler(UpDownControl.DecrementDeactivateEvent, value); }
        }

        /// <summary>
        /// Pairs with the shared activate flag exactly as RaiseIncrementDeactivateEvent does.
        /// </summary>
        public RoutedEventArgs RaiseDecrementDeactivateEvent()
        {
            if (_activateTransaction.HasValue)
            {
                _activateTransaction = null;

                return RaiseDecrementDeactivateEvent(this);
            }

            return new();
        }

        internal static RoutedEventArgs RaiseDecrementDeactivateEvent(UIElement target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs e = new()
            {
                RoutedEvent = UpDownControl.DecrementDeactivateEvent
            };
            RoutedEventHelper.RaiseEvent(target, e);

            return e;
        }

        public event RoutedEventHandler IncrementDisabled
        {
            add { AddHandler(UpDownControl.IncrementDisabledEvent, value); }
            remove { RemoveHandler(UpDownControl.IncrementDisabledEvent, value); }
        }

        /// <summary>
        /// Raises the event without checking any button state or flag.
        /// </summary>
        public RoutedEventArgs RaiseIncrementDisabledEvent()
        {
            return RaiseIncrementDisabledEvent(this);
        }

        internal static RoutedEventArgs RaiseIncrementDisabledEvent(UIElement target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs e = new()
            {
                RoutedEvent = UpDownControl.IncrementDisabledEvent
            };
            RoutedEventHelper.RaiseEvent(target, e);

            return e;
        }

        public event RoutedEventHandler DecrementDisabled
        {
            add { AddHandler(UpDownControl.DecrementDisabledEvent, value); }
            remove { RemoveHandler(UpDownControl.DecrementDisabledEvent, value); }
        }

        public RoutedEventArgs RaiseDecrementDisabledEvent()
        {
            return RaiseDecrementDisabledEvent(this);
        }

        internal static RoutedEventArgs RaiseDecrementDisabledEvent(UIElement target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs e = new()
            {
                RoutedEvent = UpDownControl.DecrementDisabledEvent
            };
            RoutedEventHelper.RaiseEvent(target, e);

            return e;
        }

        /// <summary>
        /// Looked up again on every access, so the property is null until a template containing the
        /// part has been applied.
        /// </summary>
        public FrameworkElement DecrementControl
        {
            get => GetChildElement("PART_DecrementRepeatButton");
        }

        public FrameworkElement IncrementControl
        {
            get => GetChildElement("PART_IncrementRepeatButton");
        }

        public FrameworkElement GetChildElement(string childElementName)
        {
            return GetTemplateChild(childElementName) as FrameworkElement;
        }

        /// <summary>
        /// Commands set before the template existed had no buttons to attach to, so both are
        /// attached again once the parts can be found.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PreviewableCommand.SetPreviewableCommand(DecrementControl, DecrementCommand);
            PreviewableCommand.SetPreviewableCommand(IncrementControl, IncrementCommand);
        }

        #region Private Methods
        private void BeginAdjustmentSequence(AdjustmentChange adjustmentChange)
        {
            // Recorded first so that EndAdjustmentSequence and OnKeyUp know which direction to
            // report and close.
            _adjustmentInProgress = adjustmentChange;

            switch (adjustmentChange)
            {
                case AdjustmentChange.Increase:
                    RaiseIncrementActivateEvent();
                    break;
                case AdjustmentChange.Decrease:
                    RaiseDecrementActivateEvent();
                    break;
            }

            // Opens a sequence only when none is open, so a repeated begin during a held key
            // reuses the token already held.
            if (AdjustmentSequence != null && _CurrentAdjustmentSequence == null)
            {
                _CurrentAdjustmentSequence = AdjustmentSequence.BeginAdjustmentSequence();
            }
        }

        private void EndAdjustmentSequence()
        {
            // Both checks are needed, because the token is opened only while an AdjustmentSequence
            // is bound; without one this whole block is skipped.
            if (AdjustmentSequence != null && _CurrentAdjustmentSequence != null)
            {
                // Each side is worked out separately. For example, with AdjustmentSide Right and
                // an Increase in progress, the left side is reported as NoChange and the right
                // side as Increase.
                AdjustmentSequence.EndAdjustmentSequence(_CurrentAdjustmentSequence, DetermineAdjustmentChange(FittingSide.Left, _adjustmentInProgress), DetermineAdjustmentChange(FittingSide.Right, _adjustmentInProgress));

                switch (_adjustmentInProgress)
                {
                    case AdjustmentChange.Increase:
                        RaiseIncrementDeactivateEvent();
                        break;
                    case AdjustmentChange.Decrease:
                        RaiseDecrementDeactivateEvent();
                        break;
                }

                // Cleared so that a later KeyUp or wheel event sees no open sequence and the next
                // begin opens a new one.
                _adjustmentInProgress = AdjustmentChange.NoChange;
                _CurrentAdjustmentSequence = null;
            }
        }

        /// <summary>
        /// Returns the given change only when AdjustmentSide covers the asked side: Left covers
        /// Left, Right covers Right, Binaural covers both. Undefined, or any other mix, gives
        /// NoChange; with Binaural and Decrease, both sides return Decrease.
        /// </summary>
        private AdjustmentChange DetermineAdjustmentChange(FittingSide side, AdjustmentChange adjustmentChange)
        {
            switch (side)
            {
                case FittingSide.Left:
                    switch (AdjustmentSide)
                    {
                        case FittingSide.Left:
                        case FittingSide.Binaural:
                            return adjustmentChange;
                    }
                    break;
                case FittingSide.Right:
                    switch (AdjustmentSide)
                    {
                        case FittingSide.Right:
                        case FittingSide.Binaural:
                            return adjustmentChange;
                    }
                    break;
            }

            return AdjustmentChange.NoChange;
        }
        #endregion // Private Methods

        #region Private Members
        /// <summary>
        /// The direction of the step now running, set by BeginAdjustmentSequence and cleared at its
        /// end or on KeyUp.
        /// </summary>
        private AdjustmentChange _adjustmentInProgress;
        /// <summary>
        /// Only true or null are used: true after an activate event, null once the paired
        /// deactivate has been raised.
        /// </summary>
        private bool? _activateTransaction;
        /// <summary>
        /// The opaque token from AdjustmentSequence.BeginAdjustmentSequence, passed back unchanged
        /// on end; a non-null value means a sequence is open.
        /// </summary>
        private object _CurrentAdjustmentSequence;
        #endregion // Private Members
    }
}

/*
 * Drives up/down adjustment for a fixed ear given by AdjustmentSide, running IncrementCommand and
 * DecrementCommand from the arrow keys and the mouse wheel. Each step goes through
 * BeginAdjustmentSequence and then EndAdjustmentSequence. Begin raises a bubbling activate event
 * and opens a token on AdjustmentSequence. End closes the token with the change for each ear and
 * raises the matching deactivate event. Key down opens on the first non-repeat press and key up
 * closes; a wheel step opens and closes around a single execution. Four routed events let
 * ancestors react to the start and end of each step.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
  public class UpDownSingleSideContextControl : Control
  {
    /// <summary>
    /// Not initialised here, so it holds the enum's default until the first begin. It is reset to
    /// NoChange whenever a sequence closes.
    /// </summary>
    private AdjustmentChange _adjustmentInProgress;
    /// <summary>
    /// Token from AdjustmentSequence.BeginAdjustmentSequence; null means no sequence is open.
    /// </summary>
    private object _CurrentAdjustmentSequence;

    public UpDownSingleSideContextControl()
    {
      // Cycle keeps Tab focus moving round this control's own focusable children.
      SetValue(KeyboardNavigation.TabNavigationProperty,
          KeyboardNavigationMode.Cycle);
    }

    #region Public Fields

    /// <summary>
    /// These four bubbling events mark the start and end of an increase or decrease, so an ancestor
    /// can handle them without subscribing to this control directly.
    /// </summary>
    public static readonly RoutedEvent IncrementActivateEvent =
        EventManager.RegisterRoutedEvent("IncrementActivate", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(UpDownSingleSideContextControl));

    public static readonly RoutedEvent IncrementDeactivateEvent =
        EventManager.RegisterRoutedEvent("IncrementDeactivate", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(UpDownSingleSideContextControl));

    public static readonly RoutedEvent DecrementActivateEvent =
        EventManager.RegisterRoutedEvent("DecrementActivate", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(UpDownSingleSideContextControl));

    public static readonly RoutedEvent DecrementDeactivateEvent =
        EventManager.RegisterRoutedEvent("DecrementDeactivate", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(UpDownSingleSideContextControl));

    /// <summary>
    /// The command properties have change callbacks that reach only empty virtual hooks.
    /// AdjustmentSequence and AdjustmentSide have no callback and are read when a step begins or
    /// ends.
    /// </summary>
    public static readonly DependencyProperty IncrementCommandProperty =
        DependencyProperty.Register("IncrementCommand", typeof(PreviewableCommand),
        typeof(UpDownSingleSideContextControl), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnIncrementCommandChanged)));

    public static readonly DependencyProperty DecrementCommandProperty =
        DependencyProperty.Register("DecrementCommand", typeof(PreviewableCommand),
        typeof(UpDownSingleSideContextControl), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnDecrementCommandChanged)));

    public static readonly DependencyProperty AdjustmentSequenceProperty =
        DependencyProperty.Register("AdjustmentSequence", typeof(IAdjustmentSequence),
        typeof(UpDownSingleSideContextControl), new FrameworkPropertyMetadata(null));

    /// <summary>
    /// Which ear the changes are reported for. The default None makes both ears report NoChange.
    /// </summary>
    public static readonly DependencyProperty AdjustmentSideProperty =
        DependencyProperty.Register("AdjustmentSide", typeof(FittingSide),
        typeof(UpDownSingleSideContextControl), new FrameworkPropertyMetadata(FittingSide.None));

    #endregion Public Fields

    #region Protected Overrides

    /// <summary>
    /// Positive delta increases; zero or negative decreases. Begin, execute and end run back to
    /// back, and the command runs even without a sequence. If no sequence is set, End returns false
    /// and that notch raises no deactivate event. Both paths share _CurrentAdjustmentSequence, so a
    /// token opened by a held key is closed here.
    /// </summary>
    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
      if (e.Delta > 0)
      {
        BeginAdjustmentSequence(AdjustmentChange.Increase);
        if (IncrementCommand != null)
        {
          IncrementCommand.BasicCommand.Execute(null);
        }
        EndAdjustmentSequence();
      }
      else
      {
        BeginAdjustmentSequence(AdjustmentChange.Decrease);
        if (DecrementCommand != null)
        {
          DecrementCommand.BasicCommand.Execute(null);
        }
        EndAdjustmentSequence();
      }

      e.Handled = true;

      base.OnMouseWheel(e);
    }

    /// <summary>
    /// Takes focus on any mouse press during tunnelling, so later arrow keys reach OnKeyDown.
    /// </summary>
    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
      Focus();

      base.OnPreviewMouseDown(e);
    }

    /// <summary>
    /// Up and Down are always marked handled, whether or not a command is set, and CanExecute is
    /// not checked. Only a non-repeat press opens a sequence; repeats just execute.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      switch (e.Key)
      {
        case System.Windows.Input.Key.Up:
          {
            if (!e.IsRepeat)
            {
              BeginAdjustmentSequence(AdjustmentChange.Increase);
            }

            if (this.IncrementCommand != null)
            {
              this.IncrementCommand.BasicCommand.Execute(null);
            }

            e.Handled = true;
            break;
          }
        case System.Windows.Input.Key.Down:
          {
            if (!e.IsRepeat)
            {
              BeginAdjustmentSequence(AdjustmentChange.Decrease);
            }

            if (this.DecrementCommand != null)
            {
              this.DecrementCommand.BasicCommand.Execute(null);
            }

            e.Handled = true;
            break;
          }

        default:
          break;
      }
      base.OnKeyDown(e);
    }

    /// <summary>
    /// Any key release closes an open sequence, and the event is marked handled only when one was
    /// closed.
    /// </summary>
    protected override void OnKeyUp(KeyEventArgs e)
    {
      if (EndAdjustmentSequence())
      {
        e.Handled = true;
      }
      base.OnKeyUp(e);
    }

    /// <summary>
    /// Raises the activate event for the direction first, then requests a token only if none is
    /// held. A second press before key up therefore reuses the first token.
    /// </summary>
    private void BeginAdjustmentSequence(AdjustmentChange adjustmentChange)
    {
      _adjustmentInProgress = adjustmentChange;

      switch (_adjustmentInProgress)
      {
        case AdjustmentChange.Increase:
          this.RaiseIncrementActivateEvent();
          break;
        case AdjustmentChange.Decrease:
          this.RaiseDecrementActivateEvent();
          break;
      }

      if ((this.AdjustmentSequence != null) && (_CurrentAdjustmentSequence == null))
      {
        _CurrentAdjustmentSequence = this.AdjustmentSequence.BeginAdjustmentSequence();
      }
    }

    /// <summary>
    /// Passes the right-ear change before the left-ear change, both derived from AdjustmentSide. It
    /// returns false and raises no event when no token is open or AdjustmentSequence is currently
    /// null.
    /// </summary>
    private bool EndAdjustmentSequence()
    {
      if ((AdjustmentSequence != null) &&
        (_CurrentAdjustmentSequence != null))
      {
        AdjustmentSequence.EndAdjustmentSequence(_CurrentAdjustmentSequence,
            DetermineAdjustmentChange(FittingSide.Right),
            DetermineAdjustmentChange(FittingSide.Left));
        _CurrentAdjustmentSequence = null;

        switch (_adjustmentInProgress)
        {
          case AdjustmentChange.Increase:
            this.RaiseIncrementDeactivateEvent();
            break;
          case AdjustmentChange.Decrease:
            this.RaiseDecrementDeactivateEvent();
            break;
        }

        _adjustmentInProgress = AdjustmentChange.NoChange;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Example: AdjustmentSide Right with Decrease in progress gives Decrease for Right and
    /// NoChange for Left. Binaural gives Decrease for both; None gives NoChange for both.
    /// </summary>
    private AdjustmentChange DetermineAdjustmentChange(FittingSide side)
    {
      switch (side)
      {
        case FittingSide.Right:
          {
            if (AdjustmentSide == FittingSide.Right || AdjustmentSide == FittingSide.Binaural)
            {
              return _adjustmentInProgress;
            }
            break;
          }
        case FittingSide.Left:
          {
            if (AdjustmentSide == FittingSide.Left || AdjustmentSide == FittingSide.Binaural)
            {
              return _adjustmentInProgress;
            }
            break;
          }
      }

      return AdjustmentChange.NoChange;
    }

    /// <summary>
    /// Caches the increment and decrement parts for subclasses. Each is null when missing from the
    /// template or when it is not a FrameworkElement.
    /// </summary>
    public override void OnApplyTemplate()
    {
      IncrementControl = this.GetTemplateChild("PART_Increment") as FrameworkElement;
      DecrementControl = this.GetTemplateChild("PART_Decrement") as FrameworkElement;

      base.OnApplyTemplate();
    }

    #endregion Protected Overrides

    #region Public Events

    public event RoutedEventHandler IncrementActivate
    {
      add { AddHandler(IncrementActivateEvent, value); }
      remove { RemoveHandler(IncrementActivateEvent, value); }
    }

    /// <summary>
    /// The instance form raises the event on this control itself.
    /// </summary>
    public RoutedEventArgs RaiseIncrementActivateEvent()
    {
      return RaiseIncrementActivateEvent(this);
    }

    /// <summary>
    /// The static form lets code in this assembly raise the event on any element. It returns null
    /// for a null target; otherwise it returns the args passed to RoutedEventHelper.RaiseEvent so
    /// the caller can inspect them. The other three raise pairs follow the same pattern.
    /// </summary>
    internal static RoutedEventArgs RaiseIncrementActivateEvent(UIElement target)
    {
      if (target == null)
      {
        return null;
      }

      RoutedEventArgs args = new RoutedEventArgs();
      args.RoutedEvent = IncrementActivateEvent;
      RoutedEventHelper.RaiseEvent(target, args);

      return args;
    }

    public event RoutedEventHandler IncrementDeactivate
    {
      add { AddHandler(IncrementDeactivateEvent, value); }
      remove { RemoveHandler(IncrementDeactivateEvent, value); }
    }

    public RoutedEventArgs RaiseIncrementDeactivateEvent()
    {
      return RaiseIncrementDeactivateEvent(this);
    }

    internal static RoutedEventArgs RaiseIncrementDeactivateEvent(UIElement target)
    {
      if (target == null)
      {
        return null;
      }

      RoutedEventArgs args = new RoutedEventArgs();
      args.RoutedEvent = IncrementDeactivateEvent;
      RoutedEventHelper.RaiseEvent(target, args);

      return args;
    }

    public event RoutedEventHandler DecrementActivate
    {
      add { AddHandler(DecrementActivateEvent, value); }
      remove { RemoveHandler(DecrementActivateEvent, value); }
    }

    public RoutedEventArgs RaiseDecrementActivateEvent()
    {
      return RaiseDecrementActivateEvent(this);
    }

    internal static RoutedEventArgs RaiseDecrementActivateEvent(UIElement target)
    {
      if (target == null)
      {
        return null;
      }

      RoutedEventArgs args = new RoutedEventArgs();
      args.RoutedEvent = DecrementActivateEvent;
      RoutedEventHelper.RaiseEvent(target, args);

      return args;
    }

    public event RoutedEventHandler DecrementDeactivate
    {
      add { AddHandler(DecrementDeactivateEvent, value); }
      remove { RemoveHandler(DecrementDeactivateEvent, value); }
    }

    public RoutedEventArgs RaiseDecrementDeactivateEvent()
    {
      return RaiseDecrementDeactivateEvent(this);
    }

    internal static RoutedEventArgs RaiseDecrementDeactivateEvent(UIElement target)
    {
      if (target == null)
      {
        return null;
      }

      RoutedEventArgs args = new RoutedEventArgs();
      args.RoutedEvent = DecrementDeactivateEvent;
      RoutedEventHelper.RaiseEvent(target, args);

      return args;
    }

    #endregion Public Events

    protected FrameworkElement IncrementControl { get; private set; }
    protected FrameworkElement DecrementControl { get; private set; }

    #region Public Properties

    public PreviewableCommand IncrementCommand
    {
      get
      {
        return (PreviewableCommand)GetValue(IncrementCommandProperty);
      }
      set
      {
        SetValue(IncrementCommandProperty, value);
      }
    }

    private static void OnIncrementCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((UpDownSingleSideContextControl)d).OnIncrementCommandChanged(e);
    }

    /// <summary>
    /// Empty hook for subclasses; it runs on each IncrementCommand change.
    /// </summary>
    protected virtual void OnIncrementCommandChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public PreviewableCommand DecrementCommand
    {
      get
      {
        return (PreviewableCommand)GetValue(DecrementCommandProperty);
      }
      set
      {
        SetValue(DecrementCommandProperty, value);
      }
    }

    private static void OnDecrementCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((UpDownSingleSideContextControl)d).OnDecrementCommandChanged(e);
    }

    protected virtual void OnDecrementCommandChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Read at every begin and end. Replacing it between key down and key up makes End call the new
    /// sequence with the token from the old one.
    /// </summary>
    public IAdjustmentSequence AdjustmentSequence
    {
      get
      {
        return (IAdjustmentSequence)GetValue(AdjustmentSequenceProperty);
      }
      set
      {
        SetValue(AdjustmentSequenceProperty, value);
      }
    }

    public FittingSide AdjustmentSide
    {
      get
      {
        return (FittingSide)GetValue(AdjustmentSideProperty);
      }
      set
      {
        SetValue(AdjustmentSideProperty, value);
      }
    }

    #endregion Public Properties
  }
}

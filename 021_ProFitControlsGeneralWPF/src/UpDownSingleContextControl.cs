/*
 * Hosts a single up/down part and connects it to one of three command-and-sequence sets (left,
 * right or binaural), chosen by CurrentSide. Changing a command, a sequence or CurrentSide calls
 * RefreshAdjustmentBindings, which copies the selected set into the PART_SingleUpDown part, and so
 * does applying the template. Arrow keys run the selected command and wrap a held key in an
 * adjustment sequence. The first non-repeat key down opens the sequence, repeats only execute, and
 * key up closes it and reports the change for each ear. Each mouse wheel step opens and closes its
 * own sequence around a single command execution.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Automation.Provider;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.ComponentModel;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
  public class UpDownSingleContextControl : Control
  {
    #region Fields

    /// <summary>
    /// Command for Up when CurrentSide is Binaural. Like the other five command properties, a
    /// change re-pushes the current side's bindings, so the inner part picks up the new value if
    /// this side is selected.
    /// </summary>
    public static readonly DependencyProperty BinauralIncrementCommandProperty = DependencyProperty.Register(
        "BinauralIncrementCommand",
        typeof(PreviewableCommand),
        typeof(UpDownSingleContextControl),
        new UIPropertyMetadata(new PropertyChangedCallback(BinauralIncrementCommandPropertyChanged)));

    public static readonly DependencyProperty BinauralDecrementCommandProperty = DependencyProperty.Register(
        "BinauralDecrementCommand",
        typeof(PreviewableCommand),
        typeof(UpDownSingleContextControl),
        new UIPropertyMetadata(new PropertyChangedCallback(BinauralDecrementCommandPropertyChanged)));

    public static readonly DependencyProperty RightIncrementCommandProperty = DependencyProperty.Register(
        "RightIncrementCommand",
        typeof(PreviewableCommand),
        typeof(UpDownSingleContextControl),
        new UIPropertyMetadata(new PropertyChangedCallback(RightIncrementCommandPropertyChanged)));

    public static readonly DependencyProperty RightDecrementCommandProperty = DependencyProperty.Register(
        "RightDecrementCommand",
        typeof(PreviewableCommand),
        typeof(UpDownSingleContextControl),
        new UIPropertyMetadata(new PropertyChangedCallback(RightDecrementCommandPropertyChanged)));

    public static readonly DependencyProperty LeftIncrementCommandProperty = DependencyProperty.Register(
        "LeftIncrementCommand",
        typeof(PreviewableCommand),
        typeof(UpDownSingleContextControl),
        new UIPropertyMetadata(new PropertyChangedCallback(LeftIncrementCommandPropertyChanged)));

    public static readonly DependencyProperty LeftDecrementCommandProperty = DependencyProperty.Register(
        "LeftDecrementCommand",
        typeof(PreviewableCommand),
        typeof(UpDownSingleContextControl),
        new UIPropertyMetadata(new PropertyChangedCallback(LeftDecrementCommandPropertyChanged)));

    /// <summary>
    /// Selects which set of commands and sequences is live, and defaults to Binaural. Only Left,
    /// Right and Binaural map to a set; any other value leaves the inner part with null commands
    /// and a null sequence.
    /// </summary>
    public static readonly DependencyProperty CurrentSideProperty = DependencyProperty.Register(
        "CurrentSide",
        typeof(FittingSide),
        typeof(UpDownSingleContextControl),
        new FrameworkPropertyMetadata(FittingSide.Binaural, new PropertyChangedCallback(OnCurrentSideChanged)));

    /// <summary>
    /// Its change callback only reaches a virtual hook that is empty here, so in this class it
    /// never affects which set is used.
    /// </summary>
    public static readonly DependencyProperty SupportedSideProperty = DependencyProperty.Register(
        "SupportedSide",
        typeof(FittingSide),
        typeof(UpDownSingleContextControl),
        new FrameworkPropertyMetadata(FittingSide.None, new PropertyChangedCallback(OnSupportedSideChanged)));

    /// <summary>
    /// Each sequence property calls RefreshAdjustmentBindings on change, so replacing one after the
    /// template is applied reaches the inner part at once.
    /// </summary>
    public static readonly DependencyProperty LeftAdjustmentSequenceProperty = DependencyProperty.Register(
        "LeftAdjustmentSequence",
        typeof(IAdjustmentSequence),
        typeof(UpDownSingleContextControl),
        new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnAdjustmentSequenceChanged)));

    /// <summary>
    /// Sequence for the Right side; it shares the change callback of the other two sequence
    /// properties.
    /// </summary>
    public static readonly DependencyProperty RightAdjustmentSequenceProperty = DependencyProperty.Register(
        "RightAdjustmentSequence",
        typeof(IAdjustmentSequence),
        typeof(UpDownSingleContextControl),
        new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnAdjustmentSequenceChanged)));

    public static readonly DependencyProperty BinauralAdjustmentSequenceProperty = DependencyProperty.Register(
        "BinauralAdjustmentSequence",
        typeof(IAdjustmentSequence),
        typeof(UpDownSingleContextControl),
        new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnAdjustmentSequenceChanged)));

    #endregion Fields

    /// <summary>
    /// Direction of the key press that opened the current sequence. It is reported to the sequence
    /// at key up and then reset to NoChange.
    /// </summary>
    private AdjustmentChange _adjustmentInProgress = AdjustmentChange.NoChange;
    /// <summary>
    /// Opaque token returned by the selected sequence's BeginAdjustmentSequence. Null means no
    /// sequence is open; the token must be passed back to EndAdjustmentSequence to close it.
    /// </summary>
    private object _CurrentAdjustmentSequence;

    public UpDownSingleContextControl()
    {
      // Cycle keeps Tab focus moving round this control's own focusable children instead of
      // leaving after the last one.
      SetValue(KeyboardNavigation.TabNavigationProperty,
          KeyboardNavigationMode.Cycle);
    }

    /// <summary>
    /// Returns the peer defined alongside this control.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer()
    {
      return new UpDownSingleContextAutomationPeer(this);
    }

    #region Properties

    public PreviewableCommand BinauralIncrementCommand
    {
      get
      {
        return (PreviewableCommand)GetValue(BinauralIncrementCommandProperty);
      }
      set
      {
        SetValue(BinauralIncrementCommandProperty, value);
      }
    }

    /// <summary>
    /// All six command callbacks follow this pattern: cast the sender and re-push the current
    /// side's bindings.
    /// </summary>
    private static void BinauralIncrementCommandPropertyChanged(DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      if (d != null)
      {
        UpDownSingleContextControl control = d as UpDownSingleContextControl;

        control.RefreshAdjustmentBindings();
      }
    }

    public PreviewableCommand BinauralDecrementCommand
    {
      get
      {
        return (PreviewableCommand)GetValue(BinauralDecrementCommandProperty);
      }
      set
      {
        SetValue(BinauralDecrementCommandProperty, value);
      }
    }

    private static void BinauralDecrementCommandPropertyChanged(DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      if (d != null)
      {
        UpDownSingleContextControl control = d as UpDownSingleContextControl;

        control.RefreshAdjustmentBindings();
      }
    }

    public PreviewableCommand RightIncrementCommand
    {
      get
      {
        return (PreviewableCommand)GetValue(RightIncrementCommandProperty);
      }
      set
      {
        SetValue(RightIncrementCommandProperty, value);
      }
    }

    private static void RightIncrementCommandPropertyChanged(DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      if (d != null)
      {
        UpDownSingleContextControl control = d as UpDownSingleContextControl;

        control.RefreshAdjustmentBindings();
      }
    }

    public PreviewableCommand RightDecrementCommand
    {
      get
      {
        return (PreviewableCommand)GetValue(RightDecrementCommandProperty);
      }
      set
      {
        SetValue(RightDecrementCommandProperty, value);
      }
    }

    private static void RightDecrementCommandPropertyChanged(DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      if (d != null)
      {
        UpDownSingleContextControl control = d as UpDownSingleContextControl;

        control.RefreshAdjustmentBindings();
      }
    }

    public PreviewableCommand LeftIncrementCommand
    {
      get
      {
        return (PreviewableCommand)GetValue(LeftIncrementCommandProperty);
      }
      set
      {
        SetValue(LeftIncrementCommandProperty, value);
      }
    }

    private static void LeftIncrementCommandPropertyChanged(DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      if (d != null)
      {
        UpDownSingleContextControl control = d as UpDownSingleContextControl;

        control.RefreshAdjustmentBindings();
      }
    }

    public PreviewableCommand LeftDecrementCommand
    {
      get
      {
        return (PreviewableCommand)GetValue(LeftDecrementCommandProperty);
      }
      set
      {
        SetValue(LeftDecrementCommandProperty, value);
      }
    }

    private static void LeftDecrementCommandPropertyChanged(DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      if (d != null)
      {
        UpDownSingleContextControl control = d as UpDownSingleContextControl;
        control.RefreshAdjustmentBindings();
      }
    }

    [Category("UpDownSingleContextControl")]
    public FittingSide CurrentSide
    {
      get
      {
        return (FittingSide)GetValue(CurrentSideProperty);
      }
      set
      {
        SetValue(CurrentSideProperty, value);
      }
    }

    /// <summary>
    /// The static callback forwards to the virtual instance overload, so subclasses can extend what
    /// happens on a side switch.
    /// </summary>
    private static void OnCurrentSideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((UpDownSingleContextControl)d).OnCurrentSideChanged(e);
    }

    /// <summary>
    /// Looks the part up on every access. It is null before OnApplyTemplate, or when the template
    /// has no PART_SingleUpDown of type UpDownControl.
    /// </summary>
    private UpDownControl SingleUpDown
    {
      get
      {
        return GetTemplateChild("PART_SingleUpDown") as UpDownControl;
      }
    }

    /// <summary>
    /// Switching side replaces the inner part's commands and sequence with the newly selected set.
    /// A token already held in _CurrentAdjustmentSequence is not cleared.
    /// </summary>
    protected virtual void OnCurrentSideChanged(DependencyPropertyChangedEventArgs e)
    {
      RefreshAdjustmentBindings();
    }

    /// <summary>
    /// Bindings are pushed again here because values set before the template existed had no inner
    /// part to update.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      RefreshAdjustmentBindings();
    }

    /// <summary>
    /// Performs the same template lookup as SingleUpDown; the begin and end helpers use this one to
    /// raise the part's activate and deactivate events.
    /// </summary>
    private UpDownControl UpDownControl
    {
      get
      {
        return GetTemplateChild("PART_SingleUpDown") as UpDownControl;
      }
    }

    #endregion Properties

    #region Override

    /// <summary>
    /// Up and Down are handled only when the selected side has a command whose BasicCommand can
    /// execute. Otherwise the key passes unhandled to the base class. Each getter call reads
    /// CurrentSide again.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      switch (e.Key)
      {
        case System.Windows.Input.Key.Up:
          {
            if (GetIncrementCommandForCurrentSide() != null &&
                GetIncrementCommandForCurrentSide().BasicCommand.CanExecute(null))
            {
              // Only the first, non-repeated key down opens a sequence; auto-repeats just execute
              // again. Holding Up through five repeats therefore gives six executions inside one
              // sequence.
              if (!e.IsRepeat)
              {
                BeginAdjustmentSequence(AdjustmentChange.Increase);
              }

              GetIncrementCommandForCurrentSide().BasicCommand.Execute(null);
              // The key is marked handled only after a command ran, so arrows with no runnable
              // command remain available to other handlers.
              e.Handled = true;
            }
            break;
          }
        case System.Windows.Input.Key.Down:
          {
            if (GetDecrementCommandForCurrentSide() != null &&
              GetDecrementCommandForCurrentSide().BasicCommand.CanExecute(null))
            {
              if (!e.IsRepeat)
              {
                BeginAdjustmentSequence(AdjustmentChange.Decrease);
              }

              GetDecrementCommandForCurrentSide().BasicCommand.Execute(null);

              e.Handled = true;
            }
            break;
          }
        default:
          break;
      }
      base.OnKeyDown(e);
    }

    /// <summary>
    /// Any key release tries to close the sequence, and the event is marked handled only when a
    /// token was actually closed.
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
    /// Records the direction and raises the inner part's matching activate event, then opens a
    /// sequence. A new token is requested only when none is held, so a second begin with no end in
    /// between keeps the first token but still raises the activate event again.
    /// </summary>
    private void BeginAdjustmentSequence(AdjustmentChange adjustmentChange)
    {
      _adjustmentInProgress = adjustmentChange;

      switch (_adjustmentInProgress)
      {
        case AdjustmentChange.Increase:
          UpDownControl.RaiseIncrementActivateEvent();
          break;
        case AdjustmentChange.Decrease:
          UpDownControl.RaiseDecrementActivateEvent();
          break;
      }

      if ((GetAdjustmentSequenceForCurrentSide() != null) &&
        (_CurrentAdjustmentSequence == null))
      {
        _CurrentAdjustmentSequence = GetAdjustmentSequenceForCurrentSide().BeginAdjustmentSequence();
      }
    }

    /// <summary>
    /// Closes the open token on whichever sequence CurrentSide selects at this moment, passing the
    /// right-ear change before the left-ear change. It returns false, raises nothing and keeps the
    /// recorded direction when no token is open or the selected side has no sequence.
    /// </summary>
    private bool EndAdjustmentSequence()
    {
      if ((GetAdjustmentSequenceForCurrentSide() != null) &&
        (_CurrentAdjustmentSequence != null))
      {
        GetAdjustmentSequenceForCurrentSide().EndAdjustmentSequence(_CurrentAdjustmentSequence,
            DetermineAdjustmentChange(FittingSide.Right),
            DetermineAdjustmentChange(FittingSide.Left));
        // Cleared so the next non-repeat key down opens a fresh sequence.
        _CurrentAdjustmentSequence = null;

        switch (_adjustmentInProgress)
        {
          case AdjustmentChange.Increase:
            UpDownControl.RaiseIncrementDeactivateEvent();
            break;
          case AdjustmentChange.Decrease:
            UpDownControl.RaiseDecrementDeactivateEvent();
            break;
        }

        _adjustmentInProgress = AdjustmentChange.NoChange;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Maps the recorded direction onto one ear: that ear gets the direction if CurrentSide is that
    /// ear or Binaural, otherwise NoChange. Example: with CurrentSide Left and Increase in
    /// progress, Right yields NoChange and Left yields Increase; with Binaural, both yield
    /// Increase.
    /// </summary>
    private AdjustmentChange DetermineAdjustmentChange(FittingSide side)
    {
      switch (side)
      {
        case FittingSide.Right:
          {
            if (CurrentSide == FittingSide.Right || CurrentSide == FittingSide.Binaural)
            {
              return _adjustmentInProgress;
            }
            break;
          }
        case FittingSide.Left:
          {
            if (CurrentSide == FittingSide.Left || CurrentSide == FittingSide.Binaural)
            {
              return _adjustmentInProgress;
            }
            break;
          }
      }

      return AdjustmentChange.NoChange;
    }

    /// <summary>
    /// A positive delta steps up; zero or negative steps down. The command runs only when the
    /// selected side also has a sequence. Each notch gets its own begin/end pair with a local
    /// token, so a key sequence held in _CurrentAdjustmentSequence is left untouched. The per-ear
    /// changes are computed inline the same way as in DetermineAdjustmentChange. CanExecute is not
    /// consulted, and no activate or deactivate events are raised.
    /// </summary>
    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
      PreviewableCommand command = null;
      if (e.Delta > 0)
      {
        command = GetIncrementCommandForCurrentSide();
      }
      else
      {
        command = GetDecrementCommandForCurrentSide();
      }

      if (command != null)
      {
        IAdjustmentSequence sequence = GetAdjustmentSequenceForCurrentSide();

        if (sequence != null)
        {
          object seq = sequence.BeginAdjustmentSequence();
          command.BasicCommand.Execute(null);
          sequence.EndAdjustmentSequence(seq,
              CurrentSide == FittingSide.Right || CurrentSide == FittingSide.Binaural ? (e.Delta > 0 ? AdjustmentChange.Increase : AdjustmentChange.Decrease) : AdjustmentChange.NoChange,
              CurrentSide == FittingSide.Left || CurrentSide == FittingSide.Binaural ? (e.Delta > 0 ? AdjustmentChange.Increase : AdjustmentChange.Decrease) : AdjustmentChange.NoChange);
        }
      }

      // The wheel is marked handled even when no command or sequence was available, so it does not
      // reach parent handlers.
      e.Handled = true;

      base.OnMouseWheel(e);
    }

    /// <summary>
    /// Taking focus on any mouse press, during tunnelling and before children see the press, lets
    /// later arrow keys reach OnKeyDown.
    /// </summary>
    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
      Focus();

      base.OnPreviewMouseDown(e);
    }

    #endregion Override

    #region Properties

    public FittingSide SupportedSide
    {
      get
      {
        return (FittingSide)GetValue(SupportedSideProperty);
      }
      set
      {
        SetValue(SupportedSideProperty, value);
      }
    }

    private static void OnSupportedSideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((UpDownSingleContextControl)d).OnSupportedSideChanged(e);
    }

    /// <summary>
    /// Empty hook that subclasses can use to react to SupportedSide changes.
    /// </summary>
    protected virtual void OnSupportedSideChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public IAdjustmentSequence LeftAdjustmentSequence
    {
      get
      {
        return (IAdjustmentSequence)GetValue(LeftAdjustmentSequenceProperty);
      }
      set
      {
        SetValue(LeftAdjustmentSequenceProperty, value);
      }
    }

    public IAdjustmentSequence RightAdjustmentSequence
    {
      get
      {
        return (IAdjustmentSequence)GetValue(RightAdjustmentSequenceProperty);
      }
      set
      {
        SetValue(RightAdjustmentSequenceProperty, value);
      }
    }

    public IAdjustmentSequence BinauralAdjustmentSequence
    {
      get
      {
        return (IAdjustmentSequence)GetValue(BinauralAdjustmentSequenceProperty);
      }
      set
      {
        SetValue(BinauralAdjustmentSequenceProperty, value);
      }
    }

    #endregion Properties

    #region Private Methods

    private static void OnAdjustmentSequenceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((UpDownSingleContextControl)d).RefreshAdjustmentBindings();
    }

    /// <summary>
    /// Pushes the selected side's increment command, decrement command and sequence into the inner
    /// part. It does nothing while the part is absent, which is why OnApplyTemplate calls it again.
    /// </summary>
    private void RefreshAdjustmentBindings()
    {
      if (SingleUpDown != null)
      {
        SingleUpDown.IncrementCommand = GetIncrementCommandForCurrentSide();
        SingleUpDown.DecrementCommand = GetDecrementCommandForCurrentSide();
        SingleUpDown.AdjustmentSequence = GetAdjustmentSequenceForCurrentSide();
      }
    }

    /// <summary>
    /// Each of the three selectors switches on CurrentSide the same way and returns null for None
    /// or any other unmapped value.
    /// </summary>
    private IAdjustmentSequence GetAdjustmentSequenceForCurrentSide()
    {
      switch (CurrentSide)
      {
        case FittingSide.Left:
          return LeftAdjustmentSequence;
        case FittingSide.Right:
          return RightAdjustmentSequence;
        case FittingSide.Binaural:
          return BinauralAdjustmentSequence;
        default:
          return null;
      }
    }

    private PreviewableCommand GetIncrementCommandForCurrentSide()
    {
      switch (CurrentSide)
      {
        case FittingSide.Left:
          return LeftIncrementCommand;
        case FittingSide.Right:
          return RightIncrementCommand;
        case FittingSide.Binaural:
          return BinauralIncrementCommand;
        default:
          return null;
      }
    }

    private PreviewableCommand GetDecrementCommandForCurrentSide()
    {
      switch (CurrentSide)
      {
        case FittingSide.Left:
          return LeftDecrementCommand;
        case FittingSide.Right:
          return RightDecrementCommand;
        case FittingSide.Binaural:
          return BinauralDecrementCommand;
        default:
          return null;
      }
    }

    #endregion Private Methods
  }
}

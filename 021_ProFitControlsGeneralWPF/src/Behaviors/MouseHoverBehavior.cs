/*
 * Turns raw MouseEnter and MouseLeave into a debounced hover state. Setting the attached EventName
 * string subscribes both events and stores a HoverStats object on the element. Entering starts a
 * one-shot enter timer (MouseHoverEnterMilliseconds, 500 by default), and leaving starts a leave
 * timer (MouseHoverLeaveMilliseconds, 200 by default) only if hovering was already reported. When
 * a timer ticks and the state really changes, IsMouseHover is updated, MouseHoverCommand runs with
 * the new bool, and MouseHoverChanged is raised on the element. Because each event kills both
 * timers first, only the most recent enter or leave can fire.
 */
namespace ProFit.Controls.General.WPF.Behaviors
{
  using System;
  using System.Windows;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;
  using System.Windows.Threading;

  public static class MouseHoverBehavior
  {
    /// <summary>
    /// Holds at most one DispatcherTimer for a single element and turns it into a one-shot callback
    /// that receives that element.
    /// </summary>
    internal class DispatcherTimerWrapper
    {
      public delegate void TimerTickCallback(UIElement element);
      readonly UIElement _Element;
      DispatcherTimer _Timer;
      TimerTickCallback _TimerTickCallback;

      public DispatcherTimerWrapper(UIElement element) => _Element = element;

      /// <summary>
      /// Stops any running timer before replacing it; this DispatcherTimer constructor starts the
      /// timer at once on the calling thread's dispatcher, so no Start call follows.
      /// </summary>
      public void CreateNewTimer(TimerTickCallback timerTickCallback, TimeSpan timeSpan)
      {
        KillTimer();
        _TimerTickCallback = timerTickCallback;
        _Timer = new DispatcherTimer(timeSpan, DispatcherPriority.Normal, Timer_Tick, Dispatcher.CurrentDispatcher);
      }

      /// <summary>
      /// Kills the timer before invoking the callback, so each CreateNewTimer produces at most one
      /// tick.
      /// </summary>
      private void Timer_Tick(object sender, EventArgs e)
      {
        KillTimer();
        if (_TimerTickCallback != null)
          _TimerTickCallback(_Element);
      }

      public void KillTimer()
      {
        if (_Timer != null)
        {
          _Timer.Stop();
          _Timer = null;
        }
      }
    }

    /// <summary>
    /// Per-element record kept in the HoverStats attached property; its IsHovering reads and writes
    /// the public IsMouseHover attached property, so the hover state the timers test is the same
    /// value that bindings see.
    /// </summary>
    private class HoverStats
    {
      public HoverStats(UIElement element)
      {
        Element = element;
        EnterTimerWr = new DispatcherTimerWrapper(element);
        LeaveTimerWr = new DispatcherTimerWrapper(element);
      }

      public UIElement Element { get; private set; }

      internal DispatcherTimerWrapper EnterTimerWr { get; private set; }

      internal DispatcherTimerWrapper LeaveTimerWr { get; private set; }

      public bool IsHovering
      {
        get { return GetIsMouseHover(Element); }
        set { SetIsMouseHover(Element, value); }
      }
    }

    public static readonly DependencyProperty HoverStatsProperty =
        DependencyProperty.RegisterAttached("HoverStats", typeof(HoverStats), typeof(MouseHoverBehavior),
                                    new UIPropertyMetadata(null));

    private static HoverStats GetHoverStats(DependencyObject obj)
    {
      return (HoverStats)obj.GetValue(HoverStatsProperty);
    }

    private static void SetHoverStats(DependencyObject obj, HoverStats value)
    {
      obj.SetValue(HoverStatsProperty, value);
    }

    public static DependencyProperty EventNameProperty =
        DependencyProperty.RegisterAttached("EventName", typeof(string), typeof(MouseHoverBehavior),
                                            new FrameworkPropertyMetadata(null, EventNameChanged));

    public static string GetEventName(DependencyObject target)
    {
      return (string)target.GetValue(EventNameProperty);
    }

    public static void SetEventName(DependencyObject target, string value)
    {
      target.SetValue(EventNameProperty, value);
    }


    /// <summary>
    /// A string that is new (old value null) or different from the old one subscribes both mouse
    /// events and installs fresh HoverStats. Any other change, such as clearing to null,
    /// unsubscribes, stops both timers and removes the stats.
    /// </summary>
    private static void EventNameChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
      var element = target as UIElement;
      if (element != null)
      {
        bool isHandled = false;
        if (e.NewValue is string)
        {
          if (e.OldValue == null || e.OldValue is string && (string)e.NewValue != (string)e.OldValue)
          {
            isHandled = true;
          }
        }
        if (isHandled)
        {
          element.MouseEnter += element_MouseEnter;
          element.MouseLeave += element_MouseLeave;
          SetHoverStats(element, new HoverStats(element));
        }
        else
        {
          element.MouseEnter -= element_MouseEnter;
          element.MouseLeave -= element_MouseLeave;

          var wr = GetExistingHoverStats(element);
          if (wr != null)
          {
            wr.EnterTimerWr.KillTimer();
            wr.LeaveTimerWr.KillTimer();
            SetHoverStats(element, null);
          }
        }
      }
    }

    private static HoverStats GetExistingHoverStats(UIElement element)
    {
      return GetHoverStats(element);
    }

    public static readonly DependencyProperty IsMouseHoverProperty =
        DependencyProperty.RegisterAttached("IsMouseHover", typeof(bool), typeof(MouseHoverBehavior),
                                    new UIPropertyMetadata(false));

    public static bool GetIsMouseHover(DependencyObject obj)
    {
      return (bool)obj.GetValue(IsMouseHoverProperty);
    }

    public static void SetIsMouseHover(DependencyObject obj, bool value)
    {
      obj.SetValue(IsMouseHoverProperty, value);
    }

    /// <summary>
    /// Cancels a pending leave, so a quick exit and re-entry keeps hovering, then restarts the
    /// enter delay. For example, leaving after 300 ms of a 500 ms delay kills this timer and
    /// nothing is reported.
    /// </summary>
    static void element_MouseEnter(object sender, MouseEventArgs e)
    {
      var element = (UIElement)sender;
      if (element != null)
      {
        var wr = GetExistingHoverStats(element);
        if (wr != null)
        {
          wr.EnterTimerWr.KillTimer();
          wr.LeaveTimerWr.KillTimer();
          wr.EnterTimerWr.CreateNewTimer(MouseHoverEnterTimer_Tick, TimeSpan.FromMilliseconds(GetMouseHoverEnterMilliseconds(element)));
        }
      }
    }

    /// <summary>
    /// No leave timer is started unless hover was already reported, so an element left before its
    /// enter delay elapsed never produces a notification.
    /// </summary>
    static void element_MouseLeave(object sender, MouseEventArgs e)
    {
      var element = (UIElement)sender;
      if (element != null)
      {
        var wr = GetExistingHoverStats(element);
        if (wr != null)
        {
          wr.EnterTimerWr.KillTimer();
          wr.LeaveTimerWr.KillTimer();

          if (wr.IsHovering)
          {
            wr.LeaveTimerWr.CreateNewTimer(MouseHoverLeaveTimer_Tick, TimeSpan.FromMilliseconds(GetMouseHoverLeaveMilliseconds(element)));
          }
        }
      }
    }

    public static int GetMouseHoverEnterMilliseconds(DependencyObject d)
    {
      return (int)d.GetValue(MouseHoverEnterMillisecondsProperty);
    }

    public static void SetMouseHoverEnterMilliseconds(DependencyObject d, int value)
    {
      d.SetValue(MouseHoverEnterMillisecondsProperty, value);
    }

    public static int GetMouseHoverLeaveMilliseconds(DependencyObject d)
    {
      return (int)d.GetValue(MouseHoverLeaveMillisecondsProperty);
    }

    public static void SetMouseHoverLeaveMilliseconds(DependencyObject d, int value)
    {
      d.SetValue(MouseHoverLeaveMillisecondsProperty, value);
    }

    /// <summary>
    /// Delays are read when each timer is created, so changing them affects only later enter or
    /// leave events.
    /// </summary>
    public static readonly DependencyProperty MouseHoverEnterMillisecondsProperty =
        DependencyProperty.RegisterAttached("MouseHoverEnterMilliseconds", typeof(int), typeof(MouseHoverBehavior),
                                    new FrameworkPropertyMetadata(500));
    public static readonly DependencyProperty MouseHoverLeaveMillisecondsProperty =
        DependencyProperty.RegisterAttached("MouseHoverLeaveMilliseconds", typeof(int), typeof(MouseHoverBehavior),
                                    new FrameworkPropertyMetadata(200));

    public static readonly DependencyProperty MouseHoverCommandProperty =
        DependencyProperty.RegisterAttached("MouseHoverCommand", typeof(ICommand), typeof(MouseHoverBehavior),
                                    new UIPropertyMetadata());

    public static ICommand GetMouseHoverCommand(DependencyObject obj)
    {
      return (ICommand)obj.GetValue(MouseHoverCommandProperty);
    }

    public static void SetMouseHoverCommand(DependencyObject obj, ICommand value)
    {
      obj.SetValue(MouseHoverCommandProperty, value);
    }

    /// <summary>
    /// Passes the new hover state as both the CanExecute and the Execute parameter; a missing
    /// command or a false CanExecute skips execution but not the routed event.
    /// </summary>
    private static void ExecuteCommand(UIElement element, bool isHovering)
    {
      ICommand command = GetMouseHoverCommand(element);
      if (command != null && command.CanExecute(isHovering))
        command.Execute(isHovering);
    }

    /// <summary>
    /// Direct routing raises the event only on the hovered element; handlers read IsMouseHover to
    /// learn the new state, since the args carry none.
    /// </summary>
    public static readonly RoutedEvent MouseHoverChangedEvent = EventManager.RegisterRoutedEvent(
        "MouseHoverChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(MouseHoverBehavior));

    public static void AddMouseHoverChangedHandler(DependencyObject o, RoutedEventHandler handler)
    {
      ((UIElement)o).AddHandler(MouseHoverChangedEvent, handler);
    }

    public static void RemoveMouseHoverChangedHandler(DependencyObject o, RoutedEventHandler handler)
    {
      ((UIElement)o).RemoveHandler(MouseHoverChangedEvent, handler);
    }

    /// <summary>
    /// Does nothing once the stats have been removed, and acts only on a false-to-true change, so
    /// repeated ticks after re-entry do not repeat the command or the event.
    /// </summary>
    static void MouseHoverEnterTimer_Tick(UIElement element)
    {
      if (element != null)
      {
        var wr = GetExistingHoverStats(element);

        if (wr != null)
        {
          if (!wr.IsHovering)
          {
            wr.IsHovering = true;

            ExecuteCommand(element, true);

            element.RaiseEvent(new RoutedEventArgs(MouseHoverChangedEvent));
          }
        }
      }
    }

    /// <summary>
    /// Mirror of the enter tick: state, command and event change only when hovering was true, and
    /// the command receives false.
    /// </summary>
    static void MouseHoverLeaveTimer_Tick(UIElement element)
    {
      if (element != null)
      {
        var wr = GetExistingHoverStats(element);

        if (wr != null)
        {
          if (wr.IsHovering)
          {
            wr.IsHovering = false;

            ExecuteCommand(element, false);

            element.RaiseEvent(new RoutedEventArgs(MouseHoverChangedEvent));
          }
        }
      }
    }
  }
}

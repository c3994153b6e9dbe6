/*
 * RepeatButton that brackets a press in a command sequence and exposes two bool properties whose
 * changes raise bubbling routed events. When the button gains mouse capture, a Command that
 * implements IRepeatCommand is asked to begin a sequence. The returned token is handed back to
 * EndCommandSequence when capture is lost, so the executions repeated in between belong to one
 * sequence. OrbRepeatButtonDown and AssociatedOrbRepeatButtonDown are set from outside, and each
 * change raises the matching Down or Up event through RoutedEventHelper.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Controls.General.WPF
{
    public class OrbRepeatButton : RepeatButton
    {
        /// <summary>
        /// Begins the sequence before calling base and stores the token in _CurrentTransaction for
        /// OnLostMouseCapture.
        /// </summary>
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            _DebuggingCounter++;

            if (Command is IRepeatCommand)
            {
                _CurrentTransaction = ((IRepeatCommand) Command).BeginCommandSequence();
            }
            base.OnGotMouseCapture(e);
        }

        /// <summary>
        /// Base handling runs first. The sequence opened at capture is then closed with the stored
        /// token, and the token is cleared so the next capture starts a new one.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);

            _DebuggingCounter--;

            if (Command is IRepeatCommand)
            {
                ((IRepeatCommand)Command).EndCommandSequence(_CurrentTransaction);
                _CurrentTransaction = null;
            }
        }

        /// <summary>
        /// Static, so it counts across all instances: it is incremented on capture and decremented
        /// on release.
        /// </summary>
        private static int _DebuggingCounter = 0;

        /// <summary>
        /// Token returned by BeginCommandSequence and held between capture and release; it is null
        /// when no sequence is open.
        /// </summary>
        object _CurrentTransaction;

        #region DependencyProperties
        /// <summary>
        /// A property to indicate if the Orb is being pressed.
        /// </summary>
        public static readonly DependencyProperty OrbRepeatButtonDownProperty =
            DependencyProperty.Register("OrbRepeatButtonDown", typeof (bool), typeof (OrbRepeatButton),
                                        new FrameworkPropertyMetadata(false, OnOrbRepeatButtonDownChanged));

        public bool OrbRepeatButtonDown
        {
            get { return (bool) GetValue(OrbRepeatButtonDownProperty); }
            set { SetValue(OrbRepeatButtonDownProperty, value); }
        }

        /// <summary>
        /// Static callback registered in the property metadata; it forwards to the virtual instance
        /// method so subclasses can override the reaction.
        /// </summary>
        private static void OnOrbRepeatButtonDownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OrbRepeatButton) d).OnOrbRepeatButtonDownChanged(e);
        }

        /// <summary>
        /// Raises OrbButtonDown when the value changes to true and OrbButtonUp when it changes to
        /// false.
        /// </summary>
        protected virtual void OnOrbRepeatButtonDownChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                if ((bool) e.NewValue) RaiseOrbButtonDownEvent();
                else RaiseOrbButtonUpEvent();
            }
        }

        /// <summary>
        /// A property to indicate if the Associated Orb is being pressed.
        /// </summary>
        public static readonly DependencyProperty AssociatedOrbRepeatButtonDownProperty =
            DependencyProperty.Register("AssociatedOrbRepeatButtonDown", typeof (bool), typeof (OrbRepeatButton), new FrameworkPropertyMetadata(false, OnAssociatedOrbRepeatButtonDownChanged));

        public bool AssociatedOrbRepeatButtonDown
        {
            get { return (bool) GetValue(AssociatedOrbRepeatButtonDownProperty); }
            set { SetValue(AssociatedOrbRepeatButtonDownProperty, value); }
        }

        private static void OnAssociatedOrbRepeatButtonDownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OrbRepeatButton) d).OnAssociatedOrbRepeatButtonDownChanged(e);
        }

        /// <summary>
        /// Same pattern as OnOrbRepeatButtonDownChanged for the associated orb, raising
        /// AssociatedOrbButtonDown or AssociatedOrbButtonUp.
        /// </summary>
        protected virtual void OnAssociatedOrbRepeatButtonDownChanged(DependencyPropertyChangedEventArgs e )
        {
            if (e.OldValue !=e.NewValue)
            {
                if ((bool) e.NewValue) RaiseAssociatedOrbButtonDownEvent();
                else RaiseAssociatedOrbButtonUpEvent();
            }
        }
        #endregion

        #region RoutedEvents
        /// <summary>
        /// Bubbling event, so handlers on ancestors of the button receive it as well.
        /// </summary>
        public static readonly RoutedEvent OrbButtonDownEvent =
            EventManager.RegisterRoutedEvent("OrbButtonDown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OrbRepeatButton));
        /// <summary>
        /// CLR event wrapper, so handlers can be attached in XAML or with +=.
        /// </summary>
        public event RoutedEventHandler OrbButtonDown
        {
            add { AddHandler(OrbButtonDownEvent, value); }
            remove { RemoveHandler(OrbButtonDownEvent, value); }
        }
        protected RoutedEventArgs RaiseOrbButtonDownEvent()
        {
            return RaiseOrbButtonDownEvent(this);
        }
        /// <summary>
        /// The static form lets other code in the assembly raise the event on any element. A null
        /// target raises nothing and returns null; otherwise the returned args show whether a
        /// handler marked the event Handled.
        /// </summary>
        internal static RoutedEventArgs RaiseOrbButtonDownEvent(UIElement target)
        {
            if (target == null)
                return null;

            var args = new RoutedEventArgs();
            args.RoutedEvent = OrbButtonDownEvent;
            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }


        /// <summary>
        /// Raised when OrbRepeatButtonDown changes to false; it bubbles like OrbButtonDown.
        /// </summary>
        public static readonly RoutedEvent OrbButtonUpEvent =
            EventManager.RegisterRoutedEvent("OrbButtonUp", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (OrbRepeatButton));
        public event RoutedEventHandler OrbButtonUp
        {
            add { AddHandler(OrbButtonUpEvent, value); }
            remove { RemoveHandler(OrbButtonUpEvent, value); }
        }
        protected RoutedEventArgs RaiseOrbButtonUpEvent()
        {
            return RaiseOrbButtonUpEvent(this);
        }
        internal static RoutedEventArgs RaiseOrbButtonUpEvent(UIElement target)
        {
            if (target == null)
                return null;
            var args = new RoutedEventArgs();
            args.RoutedEvent = OrbButtonUpEvent;
            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }


        /// <summary>
        /// This event and AssociatedOrbButtonUp below are raised by
        /// OnAssociatedOrbRepeatButtonDownChanged. Their static raisers handle a null target the
        /// same way.
        /// </summary>
        public static readonly RoutedEvent AssociatedOrbButtonDownEvent =
            EventManager.RegisterRoutedEvent("AssociatedOrbButtonDown", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (OrbRepeatButton));
        public event RoutedEventHandler AssociatedOrbButtonDown
        {
            add { AddHandler(AssociatedOrbButtonDownEvent, value); }
            remove { RemoveHandler(AssociatedOrbButtonDownEvent, value); }
        }
        protected RoutedEventArgs RaiseAssociatedOrbButtonDownEvent()
        {
            return RaiseAssociatedOrbButtonDownEvent(this);
        }
        internal static RoutedEventArgs RaiseAssociatedOrbButtonDownEvent(UIElement target)
        {
            if (target == null)
                return null;
            var args = new RoutedEventArgs();
            args.RoutedEvent = AssociatedOrbButtonDownEvent;
            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }


        public static readonly RoutedEvent AssociatedOrbButtonUpEvent =
            EventManager.RegisterRoutedEvent("AssociatedOrbButtonUp", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (OrbRepeatButton));
        public event RoutedEventHandler AssociatedOrbButtonUp
        {
            add { AddHandler(AssociatedOrbButtonUpEvent, value); }
            remove { RemoveHandler(AssociatedOrbButtonUpEvent, value); }
        }
        protected RoutedEventArgs RaiseAssociatedOrbButtonUpEvent()
        {
            return RaiseAssociatedOrbButtonUpEvent(this);
        }
        internal static RoutedEventArgs RaiseAssociatedOrbButtonUpEvent(UIElement target)
        {
            if (target == null)
                return null;
            var args = new RoutedEventArgs();
            args.RoutedEvent = AssociatedOrbButtonUpEvent;
            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }
        #endregion
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// An element that a bubble tip points at: when IsBubbleTipOpen is set, its BubbleTip shows in
    /// a callout below it and BubbleTipShown is raised (bubbling) so that containers can react.
    /// With HideOnClick a click closes the tip again.
    /// </summary>
    public class BubbleTipTarget : ContentControl
    {
        public static readonly RoutedEvent BubbleTipShownEvent = EventManager.RegisterRoutedEvent(
            "BubbleTipShown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BubbleTipTarget));

        public static readonly DependencyProperty BubbleTipProperty = DependencyProperty.Register(
            nameof(BubbleTip), typeof(object), typeof(BubbleTipTarget), new PropertyMetadata(null, (d, e) => ((BubbleTipTarget)d)._callout.Child = e.NewValue as UIElement ?? new TextBlock { Text = e.NewValue?.ToString(), TextWrapping = TextWrapping.Wrap, MaxWidth = 320 }));

        public static readonly DependencyProperty IsBubbleTipOpenProperty = DependencyProperty.Register(
            nameof(IsBubbleTipOpen), typeof(bool), typeof(BubbleTipTarget),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((BubbleTipTarget)d).OnIsBubbleTipOpenChanged((bool)e.NewValue)));

        public static readonly DependencyProperty HideOnClickProperty = DependencyProperty.Register(
            nameof(HideOnClick), typeof(bool), typeof(BubbleTipTarget), new PropertyMetadata(true));

        private readonly CalloutBorder _callout = new CalloutBorder();
        private readonly Popup _popup;

        public BubbleTipTarget()
        {
            _popup = new Popup { Child = _callout, PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = true, AllowsTransparency = true };
            _popup.Closed += (sender, e) => IsBubbleTipOpen = false;
        }

        public event RoutedEventHandler BubbleTipShown
        {
            add => AddHandler(BubbleTipShownEvent, value);
            remove => RemoveHandler(BubbleTipShownEvent, value);
        }

        public object BubbleTip { get => GetValue(BubbleTipProperty); set => SetValue(BubbleTipProperty, value); }

        public bool IsBubbleTipOpen { get => (bool)GetValue(IsBubbleTipOpenProperty); set => SetValue(IsBubbleTipOpenProperty, value); }

        public bool HideOnClick { get => (bool)GetValue(HideOnClickProperty); set => SetValue(HideOnClickProperty, value); }

        private void OnIsBubbleTipOpenChanged(bool isOpen)
        {
            _popup.IsOpen = isOpen;
            if (isOpen)
            {
                RaiseEvent(new RoutedEventArgs(BubbleTipShownEvent, this));
            }
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            if (HideOnClick && IsBubbleTipOpen && !(this is BubbleTipButton))
            {
                IsBubbleTipOpen = false;
            }
        }
    }
}

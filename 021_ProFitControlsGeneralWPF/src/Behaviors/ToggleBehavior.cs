/*
 * Adds an attached nullable IsToggled property that turns a Button into a toggle. Once the value
 * becomes non-null, a button without a Command gets a command that flips the value on each click.
 * The property binds two-way by default, so the flipped value flows back to the bound source.
 */
using Zenrovio.Shared.Framework.MVVM;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Controls.General.WPF.Behaviors
{
    public static class ToggleBehavior
    {
        public static readonly DependencyProperty IsToggledProperty =
            DependencyProperty.RegisterAttached("IsToggled", typeof(bool?), typeof(ToggleBehavior),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsToggledPropertyChanged));

        public static bool? GetIsToggled(DependencyObject obj)
        {
            return (bool?)obj.GetValue(IsToggledProperty);
        }

        public static void SetIsToggled(DependencyObject obj, bool? value)
        {
            obj.SetValue(IsToggledProperty, value);
        }

        private static void IsToggledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null && d is Button)
            {
                Button button = (Button)d;
                // A command the button already has is kept, so that button never toggles through
                // this behavior; the installed command is also never removed or replaced later.
                if (button.Command == null)
                {
                    button.Command = new DelegateCommand((obj) => Toggle(button));
                }
            }
        }

        private static void Toggle(DependencyObject d)
        {
            // Null stays null, while true and false swap.
            SetIsToggled(d, GetIsToggled(d) == null ? null : !GetIsToggled(d));
        }
    }
}

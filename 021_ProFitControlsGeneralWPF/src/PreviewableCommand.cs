/*
 * Holds an ICommand as BasicCommand, with CanExecute and Execute forwarding to it, plus a ToolTip
 * and the IsCommandPreviewed flag. Attaching the command to an element through the
 * PreviewableCommand attached property hooks MouseEnter and MouseLeave on that element. Those
 * handlers set and clear the flag on whichever command the element holds at that moment. Replacing
 * or removing the attached command first clears the old command's flag, so it cannot stay
 * previewed after losing its element.
 */
using System.Windows;
using System.Windows.Input;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// A step command whose effect is shown before it is taken: while the pointer is over a control
    /// the command is attached to (SetPreviewableCommand), IsCommandPreviewed is true, and listeners
    /// draw the change the command would make.
    /// </summary>
    public class PreviewableCommand : BaseNotifyPropertyChanged
    {
        public static readonly DependencyProperty PreviewableCommandProperty = DependencyProperty.RegisterAttached(
            "PreviewableCommand", typeof(PreviewableCommand), typeof(PreviewableCommand), new PropertyMetadata(null, OnPreviewableCommandChanged));

        private ICommand _basicCommand;
        private object _toolTip;
        private bool _isCommandPreviewed;

        public ICommand BasicCommand
        {
            get => _basicCommand;
            set => SetProperty(ref _basicCommand, value);
        }

        public object ToolTip
        {
            get => _toolTip;
            set => SetProperty(ref _toolTip, value);
        }

        public bool IsCommandPreviewed
        {
            get => _isCommandPreviewed;
            set => SetProperty(ref _isCommandPreviewed, value);
        }

        public bool CanExecute(object parameter)
        {
            // A null BasicCommand gives false, because comparing the nullable result with true
            // turns null into false.
            return BasicCommand?.CanExecute(parameter) == true;
        }

        public void Execute(object parameter)
        {
            // With no BasicCommand the call does nothing.
            BasicCommand?.Execute(parameter);
        }

        public static PreviewableCommand GetPreviewableCommand(DependencyObject element)
        {
            return (PreviewableCommand)element.GetValue(PreviewableCommandProperty);
        }

        public static void SetPreviewableCommand(DependencyObject element, PreviewableCommand value)
        {
            // A null element is ignored here, while GetPreviewableCommand reads its element
            // without a null check.
            element?.SetValue(PreviewableCommandProperty, value);
        }

        private static void OnPreviewableCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element))
            {
                return;
            }

            if (e.OldValue is PreviewableCommand old)
            {
                old.IsCommandPreviewed = false;
            }

            // Removing before adding keeps one pair of handlers per element, and a null new value
            // leaves none.
            element.MouseEnter -= OnMouseEnter;
            element.MouseLeave -= OnMouseLeave;
            if (e.NewValue != null)
            {
                element.MouseEnter += OnMouseEnter;
                element.MouseLeave += OnMouseLeave;
            }
        }

        /// <summary>
        /// The command is looked up when the event fires, so it is the one attached now, not the
        /// one attached when the handlers were added. If one command is attached to several
        /// elements, leaving any of them clears its flag.
        /// </summary>
        private static void OnMouseEnter(object sender, MouseEventArgs e)
        {
            var command = GetPreviewableCommand((DependencyObject)sender);
            if (command != null)
            {
                command.IsCommandPreviewed = true;
            }
        }

        private static void OnMouseLeave(object sender, MouseEventArgs e)
        {
            var command = GetPreviewableCommand((DependencyObject)sender);
            if (command != null)
            {
                command.IsCommandPreviewed = false;
            }
        }
    }
}

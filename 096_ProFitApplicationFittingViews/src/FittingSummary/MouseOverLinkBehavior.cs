/*
 * Makes a TextBlock look and act like a hyperlink that runs a command. Setting an instance as the
 * attached property's value on a TextBlock calls BindToTextBlock, which hooks the mouse and
 * DataContext events; replacing or clearing the value unbinds the old instance first. The
 * TextBlock's IsEnabled follows the command's CanExecute and is refreshed on CanExecuteChanged.
 * Mouse enter saves the cursor, decorations and foreground and swaps in a hand cursor, an
 * underline and MouseOverBrush, and mouse leave puts them back. A click runs the command only if
 * the button is both pressed and released over the text. Each instance serves one TextBlock at a
 * time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.FittingViews.FittingSummary
{
    public class MouseOverLinkBehavior : FrameworkElement
    {
        /// <summary>
        /// The TextBlock currently bound, or null when none is bound; the command handlers check it
        /// for null because a command can be set before any TextBlock is bound.
        /// </summary>
        private TextBlock _TextBlock;
        /// <summary>
        /// Cursor, decorations and brush saved on mouse enter so that mouse leave can restore them.
        /// </summary>
        private Cursor _PreviousCursor;
        private TextDecorationCollection _PreviousTextDecorations;
        private Brush _PreviousBrush;
        /// <summary>
        /// True while the link look is applied, which means the saved values above are valid.
        /// </summary>
        private bool _LinkShown;

        /// <summary>
        /// The attached value is a behavior instance, so each TextBlock gets its own instance
        /// carrying its own command and brush.
        /// </summary>
        public static readonly DependencyProperty MouseOverLinkBehaviorProperty =
            DependencyProperty.RegisterAttached(
                "MouseOverLinkBehavior",
                typeof(MouseOverLinkBehavior),
                typeof(MouseOverLinkBehavior),
                new UIPropertyMetadata(MouseOverLinkBehaviorPropertyChanged)
                );

        /// <summary>
        /// Brush used for the text while the pointer is over it; it defaults to blue.
        /// </summary>
        public static readonly DependencyProperty MouseOverBrushProperty =
            DependencyProperty.Register(
                "MouseOverBrush",
                typeof(Brush),
                typeof(MouseOverLinkBehavior),
                new UIPropertyMetadata(Brushes.Blue));

        /// <summary>
        /// A plain property on the behavior, not attached; its change callback moves the
        /// CanExecuteChanged subscription from the old command to the new one.
        /// </summary>
        public static readonly DependencyProperty MouseUpCommandProperty =
            DependencyProperty.Register(
                "MouseUpCommand",
                typeof(ICommand),
                typeof(MouseOverLinkBehavior),
                new UIPropertyMetadata(MouseUpCommandPropertyChanged)
                );

        public static MouseOverLinkBehavior GetMouseOverLinkBehavior(DependencyObject obj)
        {
            return (MouseOverLinkBehavior)obj.GetValue(MouseOverLinkBehaviorProperty);
        }

        public static void SetMouseOverLinkBehavior(DependencyObject obj, MouseOverLinkBehavior value)
        {
            obj.SetValue(MouseOverLinkBehaviorProperty, value);
        }

        private static void MouseOverLinkBehaviorPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Only TextBlocks are handled; setting the property on any other element does nothing.
            if (d is TextBlock)
            {
                var text = (TextBlock)d;

                // The old instance is unbound first so that its handlers come off before the new
                // instance adds its own.
                if (e.OldValue is MouseOverLinkBehavior)
                    ((MouseOverLinkBehavior)e.OldValue).UnBindFromTextBlock(text);

                if (e.NewValue is MouseOverLinkBehavior)
                    ((MouseOverLinkBehavior)e.NewValue).BindToTextBlock(text);
            }
        }

        public Brush MouseOverBrush
        {
            get
            {
                return (Brush)GetValue(MouseOverBrushProperty);
            }
            set
            {
                SetValue(MouseOverBrushProperty, value);
            }
        }

        public ICommand MouseUpCommand
        {
            get
            {
                return (ICommand)GetValue(MouseUpCommandProperty);
            }

            set
            {
                SetValue(MouseUpCommandProperty, value);
            }
        }

        /// <summary>
        /// With an old and a new command, UnBindFromCommand disables the text and BindToCommand
        /// then sets it to the new CanExecute; when the new value is null the text stays disabled.
        /// </summary>
        private static void MouseUpCommandPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is MouseOverLinkBehavior)
            {
                MouseOverLinkBehavior behavior = (MouseOverLinkBehavior)d;

                if (e.OldValue is ICommand)
                    behavior.UnBindFromCommand((ICommand)e.OldValue);

                if (e.NewValue is ICommand)
                    behavior.BindToCommand((ICommand)e.NewValue);
            }
        }

        private void BindToCommand(ICommand cmd)
        {
            cmd.CanExecuteChanged += cmd_CanExecuteChanged;

            // With no TextBlock bound yet, the state is applied later in BindToTextBlock.
            if (_TextBlock != null)
                _TextBlock.IsEnabled = cmd.CanExecute(null);
        }

        private void UnBindFromCommand(ICommand cmd)
        {
            cmd.CanExecuteChanged -= cmd_CanExecuteChanged;

            if (_TextBlock != null)
                _TextBlock.IsEnabled = false;
        }

        private void cmd_CanExecuteChanged(object sender, EventArgs e)
        {
            // This queries the current MouseUpCommand rather than the sender, so it reports the
            // state of whichever command is set now.
            if (_TextBlock != null)
                _TextBlock.IsEnabled = MouseUpCommand.CanExecute(null);
        }

        private void BindToTextBlock(TextBlock text)
        {
            _TextBlock = text;
            ICommand cmd = MouseUpCommand;

            // Without a command the text is disabled, so it cannot react as a link.
            _TextBlock.IsEnabled = cmd != null ? cmd.CanExecute(null) : false;

            // The behavior is not part of the TextBlock's element tree. Copying the DataContext
            // lets bindings on this element, such as one for MouseUpCommand, resolve against the
            // same data, and the handler keeps the copy current.
            DataContext = _TextBlock.DataContext;
            _TextBlock.DataContextChanged += text_DataContextChanged;
            _TextBlock.MouseEnter += text_MouseEnter;
            _TextBlock.MouseLeave += text_MouseLeave;
            _TextBlock.MouseDown += text_MouseDown;
            _TextBlock.MouseUp += text_MouseUp;
        }

        private void UnBindFromTextBlock(TextBlock text)
        {
            _TextBlock.DataContextChanged -= text_DataContextChanged;
            _TextBlock.MouseEnter -= text_MouseEnter;
            _TextBlock.MouseLeave -= text_MouseLeave;
            _TextBlock.MouseDown -= text_MouseDown;
            _TextBlock.MouseUp -= text_MouseUp;
            // IsEnabled is set back to true because the binding may have disabled the text.
            _TextBlock.IsEnabled = true;
            _TextBlock = null;
        }

        private void text_DataContextChanged(object sender,
            DependencyPropertyChangedEventArgs e)
        {
            DataContext = _TextBlock.DataContext;
        }

        private void text_MouseEnter(object sender, MouseEventArgs e)
        {
            ICommand cmd = MouseUpCommand;

            // If the command cannot run, nothing changes and _LinkShown stays false, so mouse
            // leave leaves the look untouched.
            if (cmd != null && cmd.CanExecute(null))
            {
                _PreviousCursor = CursorWaitManager.GetDefaultCursor(_TextBlock);
                _PreviousTextDecorations = _TextBlock.TextDecorations;
                _PreviousBrush = _TextBlock.Foreground;
                CursorWaitManager.SetDefaultCursor(_TextBlock, Cursors.Hand);
                _TextBlock.TextDecorations = System.Windows.TextDecorations.Underline;
                _TextBlock.Foreground = MouseOverBrush;
                _LinkShown = true;
            }
        }

        /// <summary>
        /// This restores the saved values only when MouseEnter showed the link look and saved them.
        /// </summary>
        private void text_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_LinkShown)
            {
                _LinkShown = false;
                CursorWaitManager.SetDefaultCursor(_TextBlock, _PreviousCursor);
                _TextBlock.TextDecorations = _PreviousTextDecorations;
                _TextBlock.Foreground = _PreviousBrush;
            }
        }

        private void text_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse makes the matching MouseUp reach this TextBlock even if the
            // button is released outside it.
            _TextBlock.CaptureMouse();
        }

        private void text_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only a release that follows a press on this text counts.
            if (_TextBlock.IsMouseCaptured)
            {
                _TextBlock.ReleaseMouseCapture();
                ICommand cmd = MouseUpCommand;

                // IsMouseOver cancels the click when the button is released outside the text, as a
                // button does; CanExecute is checked again at the moment of release.
                if ((cmd != null) && (_TextBlock.IsMouseOver)
                    && (cmd.CanExecute(null)))
                {
                    cmd.Execute(null);
                }
            }
        }
    }
}

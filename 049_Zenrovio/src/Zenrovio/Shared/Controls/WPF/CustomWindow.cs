/*
 * Provides a Window whose look comes from a theme style keyed on its own type, and whose caption
 * texts, margins, tooltip and commands are dependency properties for that style to bind. The
 * system menu is shown or hidden by setting or clearing the WS_SYSMENU bit in the native window
 * style. That change needs the native handle, so it runs once on SourceInitialized and again
 * whenever ShowSystemMenu changes. Closing runs through OnClosing, which refuses a close when
 * RequiresForceClose is set unless the _forceClosing flag is on, and ForceClose sets that flag
 * only for the length of its own Close call.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// The application's window: a caption area that its style lays out (primary and secondary
    /// caption texts with their commands), an optional system menu, and a close that only
    /// ForceClose performs when RequiresForceClose is set.
    /// </summary>
    public class CustomWindow : Window
    {
        /// <summary>
        /// Registered directly rather than through Register, because it alone needs a change
        /// callback. A change made before the handle exists does nothing, and the SourceInitialized
        /// handler applies the value later.
        /// </summary>
        public static readonly DependencyProperty ShowSystemMenuProperty = DependencyProperty.Register(
            nameof(ShowSystemMenu), typeof(bool), typeof(CustomWindow), new PropertyMetadata(true, (d, e) => ((CustomWindow)d).ApplySystemMenu()));

        /// <summary>
        /// The type argument is written out where the default is null, because null alone gives
        /// Register no type to infer T from.
        /// </summary>
        public static readonly DependencyProperty CaptionTextProperty = Register<string>(nameof(CaptionText), null);
        public static readonly DependencyProperty ShowCaptionTextProperty = Register(nameof(ShowCaptionText), true);
        public static readonly DependencyProperty ShowTitleProperty = Register(nameof(ShowTitle), true);
        /// <summary>
        /// A new Thickness is zero on all four sides, so these margins add no space until they are
        /// set.
        /// </summary>
        public static readonly DependencyProperty CaptionTextMarginProperty = Register(nameof(CaptionTextMargin), new Thickness());
        public static readonly DependencyProperty CaptionMenuMarginProperty = Register(nameof(CaptionMenuMargin), new Thickness());
        public static readonly DependencyProperty TitleMarginProperty = Register(nameof(TitleMargin), new Thickness());
        public static readonly DependencyProperty PrimaryCaptionTextProperty = Register<string>(nameof(PrimaryCaptionText), null);
        public static readonly DependencyProperty PrimaryCaptionToolTipProperty = Register<object>(nameof(PrimaryCaptionToolTip), null);
        public static readonly DependencyProperty PrimaryCaptionTextMarginProperty = Register(nameof(PrimaryCaptionTextMargin), new Thickness());
        public static readonly DependencyProperty PrimaryCaptionCommandProperty = Register<ICommand>(nameof(PrimaryCaptionCommand), null);
        public static readonly DependencyProperty SecondaryCaptionTextProperty = Register<string>(nameof(SecondaryCaptionText), null);
        public static readonly DependencyProperty ShowSecondaryCaptionTextProperty = Register(nameof(ShowSecondaryCaptionText), false);
        public static readonly DependencyProperty SecondaryCaptionTextMarginProperty = Register(nameof(SecondaryCaptionTextMargin), new Thickness());
        public static readonly DependencyProperty SecondaryCaptionCommandProperty = Register<ICommand>(nameof(SecondaryCaptionCommand), null);
        /// <summary>
        /// One star takes all the width the grid column is given, shared by proportion with any
        /// other star columns.
        /// </summary>
        public static readonly DependencyProperty TitleRegionWidthProperty = Register(nameof(TitleRegionWidth), new GridLength(1, GridUnitType.Star));

        /// <summary>
        /// Index -16 selects the window's style bits for GetWindowLong and SetWindowLong;
        /// WS_SYSMENU is the bit that carries the system menu.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;
        /// <summary>
        /// True only while ForceClose's Close call is running, so OnClosing can tell that close
        /// apart from any other.
        /// </summary>
        private bool _forceClosing;

        static CustomWindow()
        {
            // Without this override WPF would apply Window's style, and no template would show the
            // caption properties.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomWindow), new FrameworkPropertyMetadata(typeof(CustomWindow)));
        }

        public CustomWindow()
        {
            // The native handle first exists when SourceInitialized fires, so this is the earliest
            // moment the system menu setting can take effect.
            SourceInitialized += (sender, e) => ApplySystemMenu();
        }

        /// <summary>
        /// Registers a property of type T owned by CustomWindow with no change callback, so a
        /// change is seen only through bindings.
        /// </summary>
        private static DependencyProperty Register<T>(string name, T defaultValue)
        {
            return DependencyProperty.Register(name, typeof(T), typeof(CustomWindow), new PropertyMetadata(defaultValue));
        }

        public bool ShowSystemMenu { get => (bool)GetValue(ShowSystemMenuProperty); set => SetValue(ShowSystemMenuProperty, value); }
        public string CaptionText { get => (string)GetValue(CaptionTextProperty); set => SetValue(CaptionTextProperty, value); }
        public bool ShowCaptionText { get => (bool)GetValue(ShowCaptionTextProperty); set => SetValue(ShowCaptionTextProperty, value); }
        public bool ShowTitle { get => (bool)GetValue(ShowTitleProperty); set => SetValue(ShowTitleProperty, value); }
        public Thickness CaptionTextMargin { get => (Thickness)GetValue(CaptionTextMarginProperty); set => SetValue(CaptionTextMarginProperty, value); }
        public Thickness CaptionMenuMargin { get => (Thickness)GetValue(CaptionMenuMarginProperty); set => SetValue(CaptionMenuMarginProperty, value); }
        public Thickness TitleMargin { get => (Thickness)GetValue(TitleMarginProperty); set => SetValue(TitleMarginProperty, value); }
        public string PrimaryCaptionText { get => (string)GetValue(PrimaryCaptionTextProperty); set => SetValue(PrimaryCaptionTextProperty, value); }
        public object PrimaryCaptionToolTip { get => GetValue(PrimaryCaptionToolTipProperty); set => SetValue(PrimaryCaptionToolTipProperty, value); }
        public Thickness PrimaryCaptionTextMargin { get => (Thickness)GetValue(PrimaryCaptionTextMarginProperty); set => SetValue(PrimaryCaptionTextMarginProperty, value); }
        public ICommand PrimaryCaptionCommand { get => (ICommand)GetValue(PrimaryCaptionCommandProperty); set => SetValue(PrimaryCaptionCommandProperty, value); }
        public string SecondaryCaptionText { get => (string)GetValue(SecondaryCaptionTextProperty); set => SetValue(SecondaryCaptionTextProperty, value); }
        public bool ShowSecondaryCaptionText { get => (bool)GetValue(ShowSecondaryCaptionTextProperty); set => SetValue(ShowSecondaryCaptionTextProperty, value); }
        public Thickness SecondaryCaptionTextMargin { get => (Thickness)GetValue(SecondaryCaptionTextMarginProperty); set => SetValue(SecondaryCaptionTextMarginProperty, value); }
        public ICommand SecondaryCaptionCommand { get => (ICommand)GetValue(SecondaryCaptionCommandProperty); set => SetValue(SecondaryCaptionCommandProperty, value); }
        public GridLength TitleRegionWidth { get => (GridLength)GetValue(TitleRegionWidthProperty); set => SetValue(TitleRegionWidthProperty, value); }

        /// <summary>
        /// The menu that the style places in the caption area, beside the title.
        /// </summary>
        public System.Windows.Controls.Menu CaptionMenu { get; } = new System.Windows.Controls.Menu();

        /// <summary>
        /// When set, the window's own close (caption button, Alt+F4) is refused: only ForceClose
        /// closes it.
        /// </summary>
        public bool RequiresForceClose { get; set; }

        /// <summary>
        /// Whether the window fades in and out; the style reads it.
        /// </summary>
        public bool SupportsFadeAnimation { get; set; } = true;

        public bool IsModal { get; set; }

        /// <summary>
        /// Whether a modal window may dim what lies behind it; the style reads it.
        /// </summary>
        public bool IsModalBackgroundAllowed { get; set; } = true;

        /// <summary>
        /// Marks the window as shown modally: its owner is disabled while it shows.
        /// </summary>
        public void SetModal(bool modal)
        {
            IsModal = modal;
        }

        /// <summary>
        /// While a long operation runs (isBusy true) the window takes no mouse or keyboard input.
        /// </summary>
        public void UpdateUserInputState(bool isBusy)
        {
            IsHitTestVisible = !isBusy;
        }

        public void ForceClose()
        {
            _forceClosing = true;
            // The finally clears the flag even when Close throws or a Closing handler cancels, so
            // a later close of any other kind is refused again.
            try
            {
                Close();
            }
            finally
            {
                _forceClosing = false;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancel is set before base.OnClosing raises the Closing event, so handlers of that
            // event already see the close as cancelled.
            if (RequiresForceClose && !_forceClosing)
            {
                e.Cancel = true;
            }

            base.OnClosing(e);
        }

        private void ApplySystemMenu()
        {
            // The handle is IntPtr.Zero until the window's native source has been created; in that
            // case nothing is changed here.
            var handle = new WindowInteropHelper(this).Handle;
            if (handle == IntPtr.Zero)
            {
                return;
            }

            var style = GetWindowLong(handle, GWL_STYLE);
            // OR sets the bit and AND with its complement clears it, leaving every other style bit
            // as it was. For example, style 0x00CF0000 becomes 0x00C70000 when the menu is hidden,
            // and back again when it is shown.
            SetWindowLong(handle, GWL_STYLE, ShowSystemMenu ? style | WS_SYSMENU : style & ~WS_SYSMENU);
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}

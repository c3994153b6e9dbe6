/*
 * A WPF dialog built on TopMostDialog that also exposes a Win32 handle for Windows Forms owners.
 * ShowDialog displays it modally through the controller's view. ShowNonModal sets an owner and
 * adds it to the view's OpenWindows, and closing removes it again. When DataTrackingKey is set,
 * the show time is recorded and reported on close. Options block minimizing, show an error icon
 * and recenter the window on resize.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Interop;
using ProFit.Framework.Components;
using ProFit.DataTracking;
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF;
using PRINOZO.Common.EAModel;
using Zenrovio.Shared.Controls.WPF;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

namespace ProFit.Application.Main;

public class WPFDialog : TopMostDialog, System.Windows.Forms.IWin32Window, ProFit.Application.MVC.IWindowOperations, IWPFDialog
{
    public bool IsUsingModalWrapper;

    public WPFDialog()
    {
        RecenterOnResize = false;
        // Applies the style resource keyed by the TopMostDialog type when one is found; otherwise
        // the default style stays.
        if (TryFindResource(typeof(TopMostDialog)) is Style st)
        {
            Style = st;
        }

        // Binds the Help command so that Help opens help for this dialog.
        CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, HelpExecutedRoutedEventHandler));
    }

    public static WPFDialog CreateDialog(string title, bool showControlBox, object content, string automationId = null)
    {
        var d = new WPFDialog
        {
            Title = title,
            ShowSystemMenu = showControlBox,
            Content = content
        };
        // A null automation id is stored as an empty string.
        d.SetValue(AutomationProperties.AutomationIdProperty, automationId ?? string.Empty);
        return d;
    }

    public void HelpExecutedRoutedEventHandler(object sender, ExecutedRoutedEventArgs e)
    {
        ProFitHelp.DisplayHelp(this, HelpAccessMethod.Normal);
    }

    private DateTime DialogStartTime { get; set; }
    /// <summary>
    /// The start time is set only when a tracking key exists, matching the check in OnClosed.
    /// </summary>
    public object ShowDialog()
    {
        IsModal = true;
        if (!string.IsNullOrEmpty(DataTrackingKey))
        {
            DialogStartTime = DateTime.Now;
        }

        return ProFitController.Instance.View.ShowFormAsModal(this);
    }

    public string DataTrackingKey { get; set; }

    /// <summary>
    /// When false, a minimized dialog is brought straight back to its normal state.
    /// </summary>
    public bool AllowMinimize { get; set; } = true;

    /// <summary>
    /// Shows the system's error icon as the dialog's icon.
    /// </summary>
    public bool ShowErrorIcon
    {
        get => _showErrorIcon;
        // True builds the icon from the system Error icon's handle; false sets Icon to null.
        set
        {
            _showErrorIcon = value;
            Icon = value
                ? System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Error.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions())
                : null;
        }
    }

    private bool _showErrorIcon;

    protected override void OnStateChanged(EventArgs e)
    {
        base.OnStateChanged(e);
        // Runs after the base handling, so a minimize is undone straight away when AllowMinimize
        // is false.
        if (!AllowMinimize && WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
    }

    /// <summary>
    /// Registers the window in OpenWindows and sets its owner before Show; OnClosed undoes the
    /// registration.
    /// </summary>
    public void ShowNonModal(IDialogOwner dialogOwner)
    {
        IsModal = false;
        IsUsingModalWrapper = true;
        SetOwner(dialogOwner);
        ProFitController.Instance.View.OpenWindows.Add(this);
        if (!string.IsNullOrEmpty(DataTrackingKey))
        {
            DialogStartTime = DateTime.Now;
        }
        Show();
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        // The visit is reported with the stored start time before the window is removed from
        // OpenWindows.
        if (!string.IsNullOrEmpty(DataTrackingKey))
        {
            TrackData.DialogVisited(DataTrackingKey, DialogStartTime);
        }
        ProFitController.Instance.View.OpenWindows.Remove(this);
    }

    public void PerformClose()
    {
        ForceClose();
    }

    /// <summary>
    /// Whether the dialog was closed through ForceClose rather than by the user.
    /// </summary>
    public bool WasCloseForced { get; private set; }

    /// <summary>
    /// This method hides the base method rather than overriding it, so only calls made through a
    /// WPFDialog reference, such as PerformClose, set WasCloseForced.
    /// </summary>
    public new void ForceClose()
    {
        WasCloseForced = true;
        base.ForceClose();
    }
    /// <summary>
    /// Computed on each read; before the window's source exists, WindowInteropHelper returns a zero
    /// handle.
    /// </summary>
    public nint Handle => new WindowInteropHelper(this).Handle;

    public bool RecenterOnResize { get; set; }
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        if (RecenterOnResize)
        {
            if (sizeInfo.HeightChanged)
            {
                // Shifting by half the size change keeps the center fixed: a height going from 400
                // to 300 adds 50 to Top, and growing from 300 to 400 subtracts 50.
                Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;
            }

            if (sizeInfo.WidthChanged)
            {
                Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
            }
        }
    }

    /// <summary>
    /// Explicit implementation that forwards subscriptions to the window's own ContentRendered
    /// event.
    /// </summary>
    event EventHandler IWPFDialog.ContentRendered
    {
        add => ContentRendered += value;
        remove => ContentRendered -= value;
    }
}

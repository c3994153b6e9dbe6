/*
 * A video chat window that the user can drag with the left mouse button. The title bar and system
 * menu appear only while the pointer is in the top 30 pixels, and they vanish when it leaves the
 * window. ShowNonModal displays it topmost without blocking other windows, and PerformClose closes
 * it through IWindowOperations.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using Zenrovio.Shared.Controls.WPF;
using ProFit.Application.MVC;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace ProFit.Application.Main.Dialogs;

public class VideoChatDialog : CustomWindow, IWindowOperations
{
    public VideoChatDialog()
    {
        ShowTitle = false;
        ShowSystemMenu = false;
        ShowInTaskbar = true;

        MinHeight = 389;
        Height = MinHeight;
        MinWidth = 257;
        Width = MinWidth;

        // The CustomWindow style is looked up in this skin dictionary, so Resources must be
        // assigned before Style.
        Resources = System.Windows.Application.LoadComponent(new System.Uri("/ProFit.App;component/Skins/Common.xaml", System.UriKind.Relative)) as ResourceDictionary;
        Style = Resources[typeof(CustomWindow)] as Style;

        MouseDown += OnMouseDown;
        PreviewMouseMove += OnPreviewMouseMove;
        MouseLeave += OnMouseLeave;
    }

    public void ShowNonModal()
    {
        IsModal = false;
        IsModalBackgroundAllowed = false;
        Topmost = true;
        Show();
    }
    
    public void PerformClose()
    {
        Close();
    }

    private void OnMouseDown(object sender, MouseButtonEventArgs eventArgs)
    {
        if (eventArgs.ChangedButton == MouseButton.Left)
        {
            // DragMove is only started for the left button, so other buttons leave the window in
            // place.
            DragMove();
        }
    }

    private void OnPreviewMouseMove(object sender, MouseEventArgs eventArgs)
    {
        // Example: a pointer at Y = 12 shows the title and menu; at Y = 45 they hide.
        ShowTitle = eventArgs.GetPosition(this).Y < 30;
        ShowSystemMenu = ShowTitle;
    }

    private void OnMouseLeave(object sender, MouseEventArgs eventArgs)
    {
        ShowTitle = false;
        ShowSystemMenu = false;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        if (GetTemplateChild("moveRectangle") is Rectangle moveRectangle)
        {
            moveRectangle.Visibility = Visibility.Hidden;
        }
    }
}

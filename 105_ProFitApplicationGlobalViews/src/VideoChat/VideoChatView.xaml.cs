/*
 * Code-behind for the video chat control; its constructor only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using ProFit.Resources.GlobalResources;

namespace ProFit.Application.GlobalViews.VideoChat
{
    public partial class VideoChatView : UserControl
    {
        public VideoChatView()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;

namespace ProFit.Setup.Frame_Pages
{
    /// <summary>
    /// A page that shows nothing, put in a frame whose step has no content (the language frame once the
    /// language is chosen).
    /// </summary>
    public partial class EmptyPage : Page
    {
        public EmptyPage()
        {
            InitializeComponent();
        }
    }
}

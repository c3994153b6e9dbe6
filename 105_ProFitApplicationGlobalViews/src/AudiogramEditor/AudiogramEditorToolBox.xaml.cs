/*
 * Code-behind for the editor's toolbox user control, which only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    /// <summary>
    /// Interaction logic for AudiogramEditorToolBox.xaml
    /// </summary>
    public partial class AudiogramEditorToolBox : UserControl
    {
        public AudiogramEditorToolBox()
        {
            InitializeComponent();
        }
    }
}

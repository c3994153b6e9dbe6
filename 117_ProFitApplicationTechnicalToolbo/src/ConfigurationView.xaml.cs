/*
 * Code-behind for the instrument configuration user control; its constructor only loads the
 * XAML-defined content through InitializeComponent.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary> Displays the instruments' configuration </summary>
    public partial class ConfigurationView : UserControl
    {
        /// <inheritdoc />
        public ConfigurationView() 
        {
            InitializeComponent();
        }
    }
}

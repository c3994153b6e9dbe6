/*
 * Code-behind for the renewal-code prompt; its only code is the constructor that loads the
 * control's XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using ProFit.Framework.Configuration;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;
using ProFit.Application.GlobalViews.RenewalCode;

namespace ProFit.Application.GlobalViews.RenewalCode
{
    /// <summary>
    /// Interaction logic for RenewalCodePrompt.xaml
    /// </summary>
    public partial class RenewalCodePrompt : UserControl
    {
        public RenewalCodePrompt()
        {
            InitializeComponent();
        }
    }
}

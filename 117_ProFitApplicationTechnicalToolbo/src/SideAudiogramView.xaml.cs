/*
 * Code-behind for a WPF user control: the constructor only loads the XAML-defined content through
 * InitializeComponent, and the class adds no logic of its own.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using Zenrovio.Shared.Framework.MVVM;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// Interaction logic for SideAudiogramView.xaml
    /// </summary>
    public partial class SideAudiogramView : UserControl
    {
        public SideAudiogramView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the communication status user control: the constructor only calls
 * InitializeComponent to load the markup, and this class defines no other logic, events or state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.DataAccess;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Application.GlobalViews.Toast
{
    /// <summary>
    /// Interaction logic for InstrumentCommunicationStatusControl.xaml
    /// </summary>
    public partial class InstrumentCommunicationStatusControl : UserControl
    {
        public InstrumentCommunicationStatusControl()
        {
            InitializeComponent();
        }
    }
}

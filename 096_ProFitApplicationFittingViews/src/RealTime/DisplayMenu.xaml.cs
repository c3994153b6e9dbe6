/*
 * Code-behind for the display menu view, which only loads its markup. Unlike the capture menu it
 * handles no events here, so its behaviour comes from the XAML and its bindings.
 */
using System.Windows;
using System.Windows.Controls;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Components;
using ProFit.Application.FittingViews.AdjustmentBinding;
using PRINOZO.VirtualFitting.Features;
using System.Windows.Threading;
using ProFit.Framework.Communications;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Undo;
using PRINOZO.VirtualFitting.ComponentFramework;
using ProFit.Application.FittingViews.RealTime;
using ProFitStringEnums;
using PRINOZO.VirtualFitting.Features.Meco;
using System.ComponentModel.Composition;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.RealTime
{
    public partial class DisplayMenu : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// InitializeComponent builds the elements declared in XAML and must run before any named
        /// element is used.
        /// </summary>
        public DisplayMenu()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}

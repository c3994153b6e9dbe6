/*
 * Code-behind for the swap fit panel, whose only logic is a constructor that loads the panel's
 * XAML-defined content through InitializeComponent.
 */
using System.ComponentModel.Composition;
using System.Windows;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FeatureCommandParameters;
using ProFit.Application.FittingViews.AcousticOptions;
using ProFit.Application.FittingViews.Indicators;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.SwapFit
{
    /// <summary>
    /// Swap fit panel.
    /// </summary>
    public partial class SwapFitPanel
    {
        public SwapFitPanel()
        {
            InitializeComponent();
        }
    }
}

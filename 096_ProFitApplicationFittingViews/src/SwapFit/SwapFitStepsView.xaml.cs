/*
 * Code-behind for the swap fit steps view, holding only a constructor that builds the view's
 * XAML-defined content through InitializeComponent.
 */
using System.ComponentModel.Composition;
using System.Windows;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FeatureCommandParameters;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingViews.AcousticOptions;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.SwapFit
{
    /// <summary>
    /// Swap fit steps view.
    /// </summary>
    public partial class SwapFitStepsView
    {
        public SwapFitStepsView()
        {
            InitializeComponent();
        }
    }
}

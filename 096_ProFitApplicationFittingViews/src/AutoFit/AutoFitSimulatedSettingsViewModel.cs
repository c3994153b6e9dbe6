/*
 * Builds the view model for the simulated-result settings from a fitting side, the instrument pair
 * and a pair of result builders. Each builder gets an AutoFitMonauralSimulatedSettingsViewModel
 * for its side. The same builders also supply the feedback canceller settings providers, so both
 * panels edit state held by the builders. LeftEnabled and RightEnabled record which sides the run
 * covers. CloseCommand only raises CloseRequested and leaves closing to whoever listens.
 */
using System;
using System.Windows.Input;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.AutoFit;
using ProFit.Application.FittingViews.FeedbackCanceller;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.AutoFit
{
    public class AutoFitSimulatedSettingsViewModel : PropertyChangedViewModel
    {
        #region Constructors

        public AutoFitSimulatedSettingsViewModel(
            FittingSide runOnSide,
            IReadOnlyPair<IFittingInstrument> instruments,
            IReadOnlyPair<AutoFitSimulatedResultBuilder> simulatedResultBuilders)
        {
            LeftEnabled = runOnSide.IsSideIncluded(PRINOZO.Common.ComponentFramework.Data.Side.Left);
            RightEnabled = runOnSide.IsSideIncluded(PRINOZO.Common.ComponentFramework.Data.Side.Right);
            // Convert hands each builder together with its side to the lambda, and ToViewModel
            // wraps the resulting pair for binding.
            AutoFitSettings =
                simulatedResultBuilders.Convert((builder, side) => new AutoFitMonauralSimulatedSettingsViewModel(
                        builder,
                        side))
                    .ToViewModel();
            FbcSettings = new SimulatedFbcSettingsViewModel(runOnSide, instruments,
                simulatedResultBuilders.Convert(builder => builder.FbcSettingsProvider));
            // The command ignores its parameter. With no subscriber, the null-conditional call
            // makes it do nothing.
            CloseCommand = new DelegateCommand(_ => CloseRequested?.Invoke(this, EventArgs.Empty));
        }

        #endregion

        #region Events

        public event EventHandler CloseRequested;

        #endregion

        #region Public Interface

        #region Public Properties

        public PairViewModel<AutoFitMonauralSimulatedSettingsViewModel> AutoFitSettings { get; }

        public ICommand CloseCommand { get; }

        public SimulatedFbcSettingsViewModel FbcSettings { get; }

        public bool LeftEnabled { get; }

        public bool RightEnabled { get; }

        #endregion

        #endregion
    }
}

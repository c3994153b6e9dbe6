/*
 * Holds a left/right pair of simulated monaural FBC settings pickers and two flags for which sides
 * are enabled. The parameterless constructor builds default pickers and enables both sides. The
 * other constructor builds each side's picker from its instrument and the given provider, enables
 * only the sides included in the given side, and sets up a close command that raises
 * CloseRequested.
 */
using System;
using System.ComponentModel.Composition;
using System.Text;
using System.Windows.Input;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FeedbackCanceller;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System.Windows;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization;

namespace ProFit.Application.FittingViews.FeedbackCanceller
{
    public class SimulatedFbcSettingsViewModel : PropertyChangedViewModel
    {
        private bool _leftEnabled;
        private bool _rightEnabled;

        public SimulatedFbcSettingsViewModel()
        {
            // Each side gets its own new provider for its default picker.
            SettingsPair = Pair.Create(side => SimulatedMonauralFbcSettingsViewModel.CreateDefaultPicker(side, new SimulatedMonauralFbcSettingsProvider()))
                .ToViewModel();
            SetSide(FittingSide.Binaural);
        }

        public SimulatedFbcSettingsViewModel(FittingSide talnomexSide, 
            IReadOnlyPair<IFittingInstrument> instruments, 
            IReadOnlyPair<SimulatedMonauralFbcSettingsProvider> settingsPair)
        {
            SettingsPair = instruments
                .Convert((instrument,side) => SimulatedMonauralFbcSettingsViewModel.CreatePickerForInstrument(side, settingsPair[side], instrument)) 
                .ToViewModel();
            SetSide(talnomexSide);
            // Only this constructor creates CloseCommand; after the parameterless constructor it
            // is null.
            CloseCommand = new DelegateCommand(_ => CloseRequested?.Invoke(this, EventArgs.Empty));
        }


        public event EventHandler CloseRequested;

        public ICommand CloseCommand { get; }

        public bool LeftEnabled
        {
            get
            {
                return _leftEnabled;
            }
            set
            {
                SetProperty(ref _leftEnabled, value);
            }
        }

        public bool RightEnabled
        {
            get
            {
                return _rightEnabled;
            }
            set
            {
                SetProperty(ref _rightEnabled, value);
            }
        }

        public PairViewModel<SimulatedMonauralFbcSettingsViewModel> SettingsPair { get; }

        /// <summary>
        /// Overwrites both flags on every call, each from whether the given side value includes
        /// that side.
        /// </summary>
        public void SetSide(FittingSide sides)
        {
            LeftEnabled = sides.IsSideIncluded(Side.Left);
            RightEnabled = sides.IsSideIncluded(Side.Right);
        }
    }
}

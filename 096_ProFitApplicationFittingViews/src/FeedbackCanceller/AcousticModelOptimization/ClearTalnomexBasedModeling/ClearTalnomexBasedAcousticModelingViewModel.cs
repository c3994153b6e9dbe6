/*
 * Holds the state of a dialog for choosing which sides to clear. OK or Cancel records a
 * DialogResult and then invokes the close callback passed in. The caller then reads DialogResult
 * and GetClearSide.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FeedbackCanceller.AcousticModelOptimization.ClearTalnomexBasedModeling {
    public class ClearTalnomexBasedAcousticModelingViewModel  {
        private DelegateCommand _okCommand;
        private DelegateCommand _cancelCommand;
        private readonly Action _close;

        public ClearTalnomexBasedAcousticModelingViewModel(Action close) {
            _close = close;
        }

        public bool RightSideEnabled { get; set; }
        public bool LeftSideEnabled { get; set; }
        public bool RightSideAvailable { get; set; }
        public bool LeftSideAvailable { get; set; }
        public DialogResult DialogResult { get; set; }

        /// <summary>
        /// Only the Enabled flags are combined here; the Available flags play no part. With neither
        /// flag set, SideHelper receives no sides.
        /// </summary>
        public FittingSide GetClearSide() {
            var side = new SideHelper();
            if(RightSideEnabled) side.Add(FittingSide.Right);
            if(LeftSideEnabled) side.Add(FittingSide.Left);
            return side.Side;
        }

        /// <summary>
        /// DialogResult is set before Close, so the close callback already sees the outcome.
        /// </summary>
        public DelegateCommand OkCommand => _okCommand ?? (_okCommand = new DelegateCommand(obj => {
            DialogResult = DialogResult.Yes;
            Close();
        }));

        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(obj => {
            DialogResult = DialogResult.Cancel;
            Close();
        }));

        private void Close() {
            // With a null callback, the commands only record DialogResult.
            _close?.Invoke();
        }
    }
}

/*
 * Backs the dialog that asks which fitting sides to clear. The side flags are combined into one
 * FittingSide value, and the OK and Cancel commands set DialogResult before calling the close
 * callback. DialogResult starts as Cancel, so closing the dialog any other way counts as a cancel.
 */
using System;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AutoRealEar
{
    public class ClearRealEarMeasurementViewModel
    {
        private readonly Action _close;
        private DelegateCommand _okCommand;
        private DelegateCommand _cancelCommand;

        public ClearRealEarMeasurementViewModel(Action close)
        {
            _close = close;
            DialogResult = DialogResult.Cancel;
        }

        public bool RightSideEnabled { get; set; }

        public bool LeftSideEnabled { get; set; }

        public bool RightSideAvailable { get; set; }

        public bool LeftSideAvailable { get; set; }

        public string ClearAutoRealEarMeasurementWarningText { get; set; }

        public DialogResult DialogResult { get; set; }

        /// <summary>
        /// Adds Right and then Left to a SideHelper for each enabled flag; with both enabled, the
        /// result includes both sides.
        /// </summary>
        public FittingSide GetClearSide()
        {
            var sideHelper = new SideHelper();
            if (RightSideEnabled)
            {
                sideHelper.Add(FittingSide.Right);
            }
            if (LeftSideEnabled)
            {
                sideHelper.Add(FittingSide.Left);
            }
            return sideHelper.Side;
        }
        public DelegateCommand OkCommand
        {
            get
            {
                // Each command is created on first access and cached, so bindings always get the
                // same instance.
                return _okCommand ??
                       (_okCommand = new DelegateCommand(obj =>
                       {
                           DialogResult = DialogResult.OK;
                           Close();
                       }));
            }
        }
        public DelegateCommand CancelCommand
        {
            get
            {
                return _cancelCommand ??
                       (_cancelCommand = new DelegateCommand(obj =>
                       {
                           DialogResult = DialogResult.Cancel;
                           Close();
                       }));
            }
        }

        private void Close()
        {
            // A null close callback is tolerated; only DialogResult changes then.
            _close?.Invoke();
        }
    }
}

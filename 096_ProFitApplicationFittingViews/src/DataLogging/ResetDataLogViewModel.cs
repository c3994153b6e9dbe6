/*
 * Backs a dialog that picks which sides' data logs to reset. Callers set the availability and
 * enabled flags and the warning text. After the close callback runs, they read DialogResult and
 * GetClearSide. DialogResult starts as Cancel and becomes OK only through OkCommand.
 */
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.DataLogging
{
    public class ResetDataLogViewModel
    {
        /// <summary>
        /// May be null. In that case Close does nothing and only DialogResult changes.
        /// </summary>
        private readonly Action close;
        private DelegateCommand okCommand;
        private DelegateCommand cancelCommand;

        public ResetDataLogViewModel(Action close)
        {
            this.close = close;
            this.DialogResult = DialogResult.Cancel;
        }

        #region Public Properties

        public Boolean RightSideAvailable { get; set; }
        public Boolean LeftSideAvailable { get; set; }
        public Boolean RightSideEnabled { get; set; }
        public Boolean LeftSideEnabled { get; set; }

        public String ResetDataLogWarningText { get; set; }

        public DialogResult DialogResult { get; set; }

        /// <summary>
        /// Only the enabled flags count here, not the available flags. SideHelper combines each
        /// side that is enabled.
        /// </summary>
        public FittingSide GetClearSide()
        {
            SideHelper sideHelper = new SideHelper();

            if (RightSideEnabled) { sideHelper.Add(FittingSide.Right); }
            if (LeftSideEnabled) { sideHelper.Add(FittingSide.Left); }

            return sideHelper.Side;
        }

        #endregion

        #region Command Definitions

        public DelegateCommand OkCommand
        {
            get
            {
                // Created on first read and cached, so every binding gets the same command.
                // DialogResult is set before close runs, so the closing code already sees OK.
                return okCommand ?? (okCommand = new DelegateCommand(obj => 
                {
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }));
            }
        }

        public DelegateCommand CancelCommand
        {
            get
            {
                return cancelCommand ?? (cancelCommand = new DelegateCommand(obj =>
                {
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                }));
            }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Skips the callback when none was supplied.
        /// </summary>
        private void Close()
        {
            if (close != null)
            {
                close();
            }
        }

        #endregion

    }
}

/*
 * Lets the user pick one of six custom cased receiver options and exposes the chosen power level
 * and receiver model after the dialog closes. Update is enabled only while an option is selected;
 * it copies that option's values and closes the dialog, while Cancel sets IsCanceled, clears both
 * values and closes it.
 */
using System.Collections.Generic;
using System.Windows.Input;

using PRINOZO.TeldeLia.Definition.ProductStructures;

using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

using ProFitStringEnums;

using Zenrovio.Shared.Framework.MVVM;


namespace ProFit.Application.GlobalViews.Dialogs
{
    public class ProgramReceiverViewModel : PropertyChangedViewModel
    {
        readonly IWPFDialog _wpfDialog;
        private CustomReceiverOption _selectedReceiverOption;

        /// <summary>
        /// Builds a new list with freshly translated labels on every read, so each read of
        /// ReceiverPowerSelection returns new option instances that are not reference-equal to
        /// earlier ones. Two options share the Up power level and differ only in receiver model.
        /// </summary>
        private static List<CustomReceiverOption> _customReceiverOptions
        {
            get
            {
                return new List<CustomReceiverOption>()
                {
                    new CustomReceiverOption(UITranslator.GetString(ProFitStringKeys.CCL), ReceiverPowerLevel.L, CustomCasedReceiverModel.L),
                    new CustomReceiverOption(UITranslator.GetString(ProFitStringKeys.CCM), ReceiverPowerLevel.M, CustomCasedReceiverModel.M),
                    new CustomReceiverOption(UITranslator.GetString(ProFitStringKeys.CCH), ReceiverPowerLevel.P, CustomCasedReceiverModel.P),
                    new CustomReceiverOption(UITranslator.GetString(ProFitStringKeys.CUP50), ReceiverPowerLevel.UpMinus, CustomCasedReceiverModel.UPMinus),
                    new CustomReceiverOption(UITranslator.GetString(ProFitStringKeys.CUP70), ReceiverPowerLevel.Up, CustomCasedReceiverModel.UP),
                    new CustomReceiverOption(UITranslator.GetString(ProFitStringKeys.CUP75), ReceiverPowerLevel.Up, CustomCasedReceiverModel.UPW)
                };
            }
        }

        public bool IsCanceled { get; private set; }
        public ReceiverPowerLevel SelectedReceiverPowerLevel { get; private set; }
        public CustomCasedReceiverModel SelectedCustomCasedReceiverModel { get; private set; }

        #region Construction
        public ProgramReceiverViewModel(IWPFDialog dialog)
        {
            _wpfDialog = dialog;

            UpdateCommand = new DelegateCommand(this.ExecuteUpdate, this.CanExecuteUpdate);
            CancelCommand = new DelegateCommand(this.Cancel);
        }
        #endregion

        #region Properties

        public List<CustomReceiverOption> ReceiverPowerSelection => _customReceiverOptions;

        public CustomReceiverOption SelectedReceiverOption
        {
            get
            {
                return _selectedReceiverOption;
            }
            set
            {
                // CanExecuteUpdate depends on this selection, so the command is told to re-query
                // whenever the value changes.
                if (SetProperty(ref _selectedReceiverOption, value))
                {
                    ((DelegateCommand)UpdateCommand)?.FireCanExecuteChanged();
                }
            }
        }

        public ICommand UpdateCommand { get; protected set; }

        protected bool CanExecuteUpdate(object parameter)
        {
            return this.SelectedReceiverOption != null;
        }

        /// <summary>
        /// Reachable only with an option selected, since CanExecuteUpdate guards it; IsCanceled is
        /// reset so an earlier Cancel on this instance no longer counts.
        /// </summary>
        private void ExecuteUpdate(object parameter)
        {
            this.IsCanceled = false;
            this.SelectedReceiverPowerLevel = this.SelectedReceiverOption.PowerLevel;
            this.SelectedCustomCasedReceiverModel = this.SelectedReceiverOption.ReceiverModel;
            _wpfDialog?.PerformClose();
        }

        public ICommand CancelCommand { get; protected set; }

        private void Cancel(object parameter)
        {
            this.IsCanceled = true;
            this.SelectedReceiverPowerLevel = null;
            this.SelectedCustomCasedReceiverModel = null;
            _wpfDialog.PerformClose();
        }
        #endregion
    }

    /// <summary>
    /// Pairs a display label with the power level and receiver model it stands for; ToString
    /// returns the label so the option shows as text when no item template is used.
    /// </summary>
    public class CustomReceiverOption
    {
        public string Label { get; }

        public ReceiverPowerLevel PowerLevel { get; }

        public CustomCasedReceiverModel ReceiverModel { get; }

        public CustomReceiverOption(string label, ReceiverPowerLevel powerLevel, CustomCasedReceiverModel model)
        {
            this.Label = label;
            this.PowerLevel = powerLevel;
            this.ReceiverModel = model;
        }

        public override string ToString()
        {
            return Label;
        }
    }
}

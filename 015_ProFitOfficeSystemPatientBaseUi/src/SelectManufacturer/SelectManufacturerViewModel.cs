using ProFit.OfficeSystem;
using Zenrovio.Shared.Framework.MVVM;
using System.Collections.Generic;
using System.Windows.Input;

namespace ProFit.OfficeSystem.PatientBase.Ui.SelectManufacturer
{
    /// <summary>
    /// Lets the user choose one manufacturer from the given list; the choice is read from
    /// SelectedManufacturer.
    /// </summary>
    public class SelectManufacturerViewModel
        : PatientBaseViewModelBase
    {
        #region Constructor

        public SelectManufacturerViewModel(IList<ModuleIDEnum> mfgList)
        {
            MfgList = mfgList;

            this.MfgSelectCommand = new DelegateCommand(this.ExecuteMfgSelectCommand);
        }

        #endregion

        #region Command functions

        /// <summary>
        /// A parameter that is not a ModuleIDEnum, null included, selects ModuleIDEnum.Unknown.
        /// </summary>
        private void ExecuteMfgSelectCommand(object obj)
        {
            var mfg = obj is ModuleIDEnum
                ? (ModuleIDEnum)obj
                : ModuleIDEnum.Unknown;
            this.SelectedManufacturer = mfg;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The manufacturer list.
        /// </summary>
        public IList<ModuleIDEnum> MfgList { get; set; }

        /// <summary>
        /// The selected manufacturer.
        /// </summary>
        public ModuleIDEnum SelectedManufacturer { get; set; }

        /// <summary>
        /// The manufacturer select command.
        /// </summary>
        public ICommand MfgSelectCommand { get; set; }

        #endregion
    }
}

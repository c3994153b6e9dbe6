using System;
using System.Globalization;
using System.Windows.Input;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.Main.Dialogs.AboutDialogs
{
    public class AboutDSLv5ViewModel
    {
        public ICommand CloseCommand { get; private set; }

        public AboutDSLv5ViewModel(Action<Object> executeClose)
        {
            CloseCommand = new DelegateCommand(executeClose);
        }

        public string Copyright
        {
            get
            {
                // The translated label is used as a composite format string, with the DSLv5
                // version as argument {0}, formatted in the current culture.
                return String.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.VersionProductCopyrightLabel), VersionNumberProvider.Instance.DSLv5Version);
            }
        }
    }
}

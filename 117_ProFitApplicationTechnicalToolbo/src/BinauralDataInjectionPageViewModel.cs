/*
 * Page view model titled "Data Injection" that owns a single tab. The tab is an auto-fit results
 * injection view model bound to the fitting data manager's auto-fit injection manager. Disposing
 * the page disposes that tab, which stops its directory watcher.
 */
using System;

namespace ProFit.Application.TechnicalToolbox
{
    public class BinauralDataInjectionPageViewModel : Zenrovio.Shared.Framework.MVVM.PropertyChangedViewModel, IDisposable
    {
        #region Constructor

        public BinauralDataInjectionPageViewModel(MVC.FittingModel fittingModel)
        {
            // HeaderText is set through its init accessor and overrides the title-based header
            // that the constructor assigns, while the tab label stays "Auto Fit Results".
            AutoFitDataInjectionTab = new BinauralDataInjectionViewModel<FittingLogicCore.Managers.DataInjection.AutoFit.MonauralAutoFitIntermediaryData>(fittingModel.FittingDataManager.AutoFitDataInjectionManager, "Auto Fit Results")
            {
                HeaderText = "Auto Fit Results Data Injection",
            };
        }

        #endregion Constructor

        public string Title => "Data Injection";

        public BinauralDataInjectionViewModel<FittingLogicCore.Managers.DataInjection.AutoFit.MonauralAutoFitIntermediaryData> AutoFitDataInjectionTab { get; }

        #region IDisposable

        public void Dispose()
        {
            AutoFitDataInjectionTab.Dispose();
        }

        #endregion IDisposable
    }
}

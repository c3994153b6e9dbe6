/*
 * Extends the capture display menu view model for reports, narrowing the capture data to the
 * single fitting side that is supplied by property injection. It exposes that side's newest six
 * captures, sorted by timestamp descending, and whether any captured curve on that side is
 * visible. Commands and labels come unchanged from the base view model.
 */
using Zenrovio.Shared.Framework.MVVM;
using System.ComponentModel;
using System.Windows.Data;
using PRINOZO.Fitting.Services.RealTime;
using PRINOZO.VirtualFitting.Features.Meco;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Application.FittingViews.AdjustmentBinding;
using PRINOZO.VirtualFitting.Features;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Undo;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using System.ComponentModel.Composition;


namespace ProFit.Application.FittingViews.RealTime
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CaptureDisplayMenuReportViewModel : CaptureDisplayMenuViewModel, IReportCapturesViewModel
    {
        [ImportingConstructor]
        public CaptureDisplayMenuReportViewModel(IRealTimeProvider realTimeProvider, IFittingViewModelContext context) : base(realTimeProvider, context) { }
         
        [Import]
        public FittingSide Side { get; set; }

        public ICollectionView LastSixItemsView
        {
            get
            {
                if (RealTimeCaptureManager != null)
                {
                    // Uses the default view of the side's six-item collection, so this sort
                    // applies to every binding sharing that default view. The result is null when
                    // no capture manager exists.
                    ICollectionView view = CollectionViewSource.GetDefaultView(RealTimeCaptureManager.GetLastSixCompositeDataCollection(Side));

                    view.SortDescriptions.Add(new SortDescription("TimeStamp", ListSortDirection.Descending));

                    return view;
                }
                return null;
            }
        }

        public bool HasCaptures
        {
            get
            {
                return RealTimeCaptureManager.AreAnyCapturedCurvesVisible(Side);
            }
        }
    }
}

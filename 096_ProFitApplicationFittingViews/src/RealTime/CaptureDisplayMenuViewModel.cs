/*
 * Drives the capture display popup, which lists captured curves, deletes one or all of them, makes
 * them all visible and closes. Every access fetches the real-time provider's current capture
 * manager anew, so a missing manager yields a null ItemsView, read-only state and commands that do
 * nothing. While active, the view model listens for bulk replacement of captures and raises
 * ItemsView so the list rebinds, and SetInactive removes that handler. RealTimeControlVM must be
 * assigned from outside before the close command runs.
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
using System;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Undo;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using System.ComponentModel.Composition;


namespace ProFit.Application.FittingViews.RealTime
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CaptureDisplayMenuViewModel : AdjustmentFittingViewModel
    {
        [ImportingConstructor]
        public CaptureDisplayMenuViewModel(IRealTimeProvider realTimeProvider, IFittingViewModelContext context) : base(context) { _RealTimeProvider = realTimeProvider; }

        protected override void SetActive()
        {
            base.SetActive();
            // Subscribing after base activation and then raising ItemsView makes the list re-read
            // the manager's collection as it stands when the menu becomes active.
            _RealTimeProvider.CaptureManager_CaptureCompositeBulkReplacementCompleted += RealTimeCaptureManager_CaptureCompositeBulkReplacementCompleted;
            OnPropertyChanged("ItemsView");
        }

        protected override void SetInactive()
        {
            // Unsubscribing stops an inactive menu from being notified, and stops the provider
            // from holding this instance through the handler delegate.
            _RealTimeProvider.CaptureManager_CaptureCompositeBulkReplacementCompleted -= RealTimeCaptureManager_CaptureCompositeBulkReplacementCompleted;
            base.SetInactive();
        }

        private void RealTimeCaptureManager_CaptureCompositeBulkReplacementCompleted(object sender, EventArgs e)
        {
            // Raising ItemsView makes bindings call its getter again, which looks up the manager
            // and its collection anew after the bulk replacement.
            OnPropertyChanged("ItemsView");
        }

        public bool IsReadOnly
        {
            get
            {
                // A missing capture manager counts as read-only, which disables both delete
                // commands through their can-execute checks.
                return (_RealTimeProvider.CaptureManager_GetCaptureManager()?.IsReadOnly ?? true);
          
            }
         }

        #region Capture Display 
        #region Data and Display OBjects
        private readonly IRealTimeProvider _RealTimeProvider;
        #endregion

        #region Commands
        private DelegateCommand _deleteItemCommand;
        public DelegateCommand DeleteItemCommand
        {
            get
            {
                if (object.ReferenceEquals(_deleteItemCommand, null))
                {
                    // The command is created once, on first read, and each run looks up the
                    // manager again, so it acts on whichever manager is current.
                    _deleteItemCommand = new DelegateCommand((param) =>
                    {
                        RealTimeCaptureManager captureManager = _RealTimeProvider.CaptureManager_GetCaptureManager();
                        if (captureManager != null)
                        {
                            // The command parameter must be a boxed Guid identifying the curve;
                            // any other parameter makes the cast throw.
                            captureManager.DeleteCaptureCurve((Guid)param);
                        }
                    },
                    (param) =>
                    {
                        return !IsReadOnly;
                    });
                }
                return _deleteItemCommand;
            }
        }

        /// <summary>
        /// This value is not cached: every read asks the provider, so it can be null whenever no
        /// manager exists.
        /// </summary>
        public RealTimeCaptureManager RealTimeCaptureManager
        {
            get
            {
                return _RealTimeProvider.CaptureManager_GetCaptureManager();
            }
        }


        public ICollectionView ItemsView
        {
            get
            {
                if (RealTimeCaptureManager != null)
                {
                    // Sorted newest first by TimeStamp. The result is null when there is no
                    // capture manager, which leaves bound lists empty.
                    ICollectionView view = CollectionViewSource.GetDefaultView((RealTimeCaptureManager.CompositeDataCollection));

                    view.SortDescriptions.Add(new SortDescription("TimeStamp", ListSortDirection.Descending));

                    return view;
                }
                return null;
            }
        }

        private DelegateCommand _viewAllCommand;
        public DelegateCommand ViewAllCommand
        {
            get
            {
                if (object.ReferenceEquals(_viewAllCommand, null))
                {
                    // No can-execute check is given, so View all stays available even when the
                    // captures are read-only.
                    _viewAllCommand = new DelegateCommand((param) =>
                    {
                        RealTimeCaptureManager captureManager = _RealTimeProvider.CaptureManager_GetCaptureManager();
                        if (captureManager != null)
                        {
                            captureManager.ViewAllCaptureCurves();
                        }
                    });
                }
                return _viewAllCommand;
            }
        }

        private DelegateCommand _deleteAllCommand;
        public DelegateCommand DeleteAllCommand
        {
            get
            {
                if (object.ReferenceEquals(_deleteAllCommand, null))
                {
                    // Guarded by the same read-only check as single deletion, and runs nothing
                    // when no manager exists.
                    _deleteAllCommand = new DelegateCommand((param) =>
                    {
                        RealTimeCaptureManager captureManager = _RealTimeProvider.CaptureManager_GetCaptureManager();
                        if (captureManager != null)
                        {
                            captureManager.DeleteAllCaptureCurves();
                        }
                    },
                    (param) =>
                    {
                        return !IsReadOnly;
                    });
                }
                return _deleteAllCommand;
            }
        }

        public string PopupLabel
        {
            get
            {
                // Labels are looked up through the translator on every read rather than cached.
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Capture_Display_Menu_Label);
            }
        }

        public string ViewAllButtonLabel
        {
            get
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Capture_Display_Menu_View_All_Button_Label);
            }
        }

        public string DeleteAllButtonLabel
        {
            get
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Capture_Display_Menu_Delete_All_Button_Label);
            }
        }

        public string CurveLabelHeaderLabel
        {
            get
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Capture_Header_Curve_Header_Label);
            }
        }
        public string ViewHeaderLabel
        {
            get
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Capture_Header_View_All_Label);
            }
        }
        public string DeleteHeaderLabel
        {
            get
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Capture_Header_Delete_Header_Label);
            }
        }
        #endregion  

       

        #endregion

       
        #region Common Reference
        /// <summary>
        /// Set by the owner so the close command can reach the popup state; if it is left null,
        /// running the close command throws.
        /// </summary>
        public RealTimeControlViewModel RealTimeControlVM { get; set; }
        #endregion

        #region Commands
        private DelegateCommand _closeCaptureDisplayMenuPopup;
        public DelegateCommand CloseCaptureDisplayPopupCommand
        {
            get
            {
                if (object.ReferenceEquals(_closeCaptureDisplayMenuPopup, null))
                {
                    _closeCaptureDisplayMenuPopup = new DelegateCommand((param) =>
                    {
                        // Closing only sets the owner's open flag to false; the popup itself is
                        // not touched here.
                        RealTimeControlVM.CaptureDisplayMenuIsOpen = false;
                    });
                }
                return _closeCaptureDisplayMenuPopup;
            }
        }
        #endregion
    }
}

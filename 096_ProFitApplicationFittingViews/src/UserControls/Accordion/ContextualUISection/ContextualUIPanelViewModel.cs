using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System;
using ProFit.Controls.CustomMessageCore;

namespace ProFit.Application.FittingViews.UserControls.Accordion.ContextualUISection
{
    /// <summary>
    /// This class drives the Contextual UI panel
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ContextualUIPanelViewModel : AdjustmentFittingViewModel
    {
        #region Non-Public Member Data

        private BinauralBooleanAdjustmentCompositeViewModel _phoneCallContextualUIEnabledAdjustmentVM;

        private readonly bool _isLEAudio;

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context"></param>
        [ImportingConstructor]
        public ContextualUIPanelViewModel(IFittingViewModelContext context) : base(context)
        {
            // The LE Audio wording is used if either instrument supports LE Audio accessories; a
            // missing virtual hearing aid counts as not supporting it. The value is fixed for the
            // life of this view model.
            _isLEAudio = context.Instruments.Any(i => i.VirtualHearingAid?.SupportsLEAudioAccessories() == true);
        }
        #endregion

        #region public Properties

        /// <summary>
        ///  This method determines the text to be displayed on contextual UI display.
        /// </summary>
        public string ManagePhoneCallsDescription
        {
            get
            {
                // Four texts come from two flags: the SCIF state picks the Android or iOS wording
                // and _isLEAudio picks the LE Audio variant. Only the LE Audio strings take a
                // format argument, filled with two line breaks to split paragraphs.
                return ViewModelContext.WirelessFeatureStateProvider.IsScifEnabled
                    ? _isLEAudio
                            ? string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ACCORDION_CONTEXTUAL_UI_CALLS_LE_AUDIO_ANDROID_TITLE), Environment.NewLine + Environment.NewLine)
                            : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ACCORDION_CONTEXTUAL_UI_CALLS_STALE_SCIF_ANDROID_TITLE)
                        : _isLEAudio
                            ? string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ACCORDION_CONTEXTUAL_UI_CALLS_LE_AUDIO_IOS_TITLE), Environment.NewLine + Environment.NewLine)
                            : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ACCORDION_CONTEXTUAL_UI_CALLS_SCIF_IOS_TITLE);
            }
        }

        /// <summary>
        /// Provides data to drive the UI
        /// </summary>
        public BinauralBooleanAdjustmentCompositeViewModel PhoneCallContextualUIEnabledAdjustmentVM
        {
            get { return _phoneCallContextualUIEnabledAdjustmentVM; }
            set
            {
                SetProperty(ref _phoneCallContextualUIEnabledAdjustmentVM, value);
            }
        }
        #endregion

        #region Fitting View Model Implementation

        /// <summary>
        /// Subscribe to event handlers to allow the feature state providers to update the fitting state.
        /// </summary>
        protected override void SetActive()
        {
            // SCIF state can change while the panel is shown, so the description is re-raised on
            // each change; subscribing only while active keeps an inactive view from being held
            // and updated by the provider.
            ViewModelContext.WirelessFeatureStateProvider.ScifStateChanged += WirelessFeatureStateProvider_ScifStateChanged;
            base.SetActive();
        }

        /// <summary>
        /// Stop listening to the state changed events.
        /// </summary>
        protected override void SetInactive()
        {
            // Must mirror the subscription in SetActive so that repeated activation does not add
            // duplicate handlers.
            ViewModelContext.WirelessFeatureStateProvider.ScifStateChanged -= WirelessFeatureStateProvider_ScifStateChanged;
            base.SetInactive();
        }

        /// <summary>
        /// Refresh the view model for phone call contextual UI.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            // The adjustment is read-only here, so this panel only shows the instrument value and
            // never writes it.
            PhoneCallContextualUIEnabledAdjustmentVM = RefreshAdjustmentViewModel(PhoneCallContextualUIEnabledAdjustmentVM,
                                                                                  new BooleanAdjustmentViewModelFactory(),
                                                                                  GetAdjustment);
            base.RefreshAdjustmentViewModels();
        }

        #endregion        

        #region Event Handlers

        /// <summary>
        /// On handling state channged event, notify the PropertidesChanged for all the properties with dependencies on Available Feature.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WirelessFeatureStateProvider_ScifStateChanged(object sender, EventArgs e)
        {
            // Only the description depends on SCIF state; the adjustment view model is not
            // rebuilt.
            OnPropertyChanged(nameof(ManagePhoneCallsDescription));
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// This method gets the values from VHAL and builds the object for passting it to AdjustmentViewModelFactory.
        /// </summary>
        /// <param name="fittingInstrument"></param>
        /// <returns></returns>
        private static AdjustmentInfo<bool> GetAdjustment(IFittingInstrument fittingInstrument)
        {
            // If the instrument has no virtual hearing aid the original value is null rather than
            // an exception.
            return CreateAdjustmentInfo(fittingInstrument.VirtualHearingAid?.GetComponent<PRINOZO.VirtualFitting.Features.UserControls.IUserControlsFeature>().IsPhoneCallContextualUIEnabled,
                                        new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UNDOREDO_CHANGED_CONTEXTUAL_UI_CALLS)),
                                        SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(adjustment: SessionNotesAdjustment.FittingCheckContextualUIPhoneCall));

        }

        #endregion
    }
}

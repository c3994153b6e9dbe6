/*
 * Builds the per-preset mid-frequency-management switches for a feedback-cancellation dialog. Each
 * time the adjustment view models are refreshed while active, it collects the editable presets of
 * every instrument that has a virtual hearing aid. It then creates one binaural boolean adjustment
 * per distinct preset, bound to that preset's MidFrequencyManagementEnabled value, and labels it
 * from a fixed table. Each side's adjustment is watched, so any property change sets HasChanges.
 * Old adjustments are detached and disposed on each refresh and on Dispose, and CloseCommand
 * simply runs the close action supplied by the creator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using Microsoft.Xaml.Behaviors.Core;
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FeedbackCanceller
{
    /// <summary>
    /// Pairs a translated preset label with the left and right boolean adjustments shown in one
    /// row.
    /// </summary>
    public class MidFrequencyManagementAdjustment
    {
        public MidFrequencyManagementAdjustment(string adjustmentName, BinauralBooleanAdjustmentCompositeViewModel adjustments)
        {
            AdjustmentName = adjustmentName;
            Adjustments = adjustments;
        }

        public string AdjustmentName { get; }
        public BinauralBooleanAdjustmentCompositeViewModel Adjustments { get; }
    }

    public class FeedbackCancellerMidFrequencyManagementViewModel : SupportedSideAdjustmentFittingViewModel, IDisposable
    {
        private readonly ObservableCollectionEx<MidFrequencyManagementAdjustment> _viewModels = new ObservableCollectionEx<MidFrequencyManagementAdjustment>();

        /// <summary>
        /// Indexed directly by preset number, so only presets 0 to 3 have a label.
        /// </summary>
        private static readonly ProFitStringKeys[] Labels =
        {
            ProFitStringKeys.FBC_LABEL_MID_FREQUENCY_MANAGEMENT1,
            ProFitStringKeys.FBC_LABEL_MID_FREQUENCY_MANAGEMENT2,
            ProFitStringKeys.FBC_LABEL_MID_FREQUENCY_MANAGEMENT3,
            ProFitStringKeys.FBC_LABEL_MID_FREQUENCY_MANAGEMENT4
        };

        public FeedbackCancellerMidFrequencyManagementViewModel(IFittingViewModelContext context, Action closeDialog) : base(context)
        {
            // The dialog's close behaviour comes entirely from the action passed in.
            CloseCommand = new ActionCommand(closeDialog);
        }

        /// <summary>
        /// Read when each adjustment is created, so it must be set before a refresh for the new
        /// adjustments to carry it.
        /// </summary>
        public Guid UndoSyncId { get; set; }

        public void Dispose()
        {
            ClearAdjustmentModels();
        }

        private AdjustmentInfo<bool> GetAdjustment(IFittingInstrument fi, int presetIndex)
        {
            // Returns null when the instrument, its virtual hearing aid or the
            // feedback-cancellation component is missing; presetIndex must be a valid index into
            // FeaturePresets.
            var feature = fi?.VirtualHearingAid?.GetComponent<IFeedbackCancellationFeature>();
            if (feature == null)
            {
                return null;
            }
            return CreateAdjustmentInfo(feature.FeaturePresets[presetIndex].MidFrequencyManagementEnabled,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.FBC_MENU_MID_FREQUENCY_MANAGEMENT), false, UndoTextTypeOption.UseBaseText),
                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.MidFrequencyManagement, presetIndex),
                UndoSyncId);
        }

        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();

            // Notifications are held back while the list is emptied and refilled, so the view is
            // not told of each single removal and addition.
            _viewModels.SupressNotification = true;
            ClearAdjustmentModels();
            // When inactive, the list stays empty after the clear above.
            if (IsActive)
            {
                var allEditablePresets = new List<int>();
                foreach (var fittingInstrument in Instruments)
                {
                    if (fittingInstrument.VirtualHearingAid != null)
                    {
                        var presets = PresetUtils.GetAllEditablePresets(false, fittingInstrument.VirtualHearingAid);
                        allEditablePresets.AddRange(presets);
                    }
                }

                // Distinct turns the per-side lists into one row per preset: left {0, 1} and right
                // {0, 2} give rows for presets 0, 1 and 2.
                foreach (var preset in allEditablePresets.Distinct())
                {
                    // The lambda captures the foreach variable, which C# gives a fresh copy on
                    // each iteration, so every row reads its own preset; a null result adds no
                    // row.
                    var adjustmentViewModel = CreateBinauralAdjustmentViewModel(new BooleanAdjustmentViewModelFactory(), fi => GetAdjustment(fi, preset));
                    if (adjustmentViewModel != null)
                    {
                        var vm = new MidFrequencyManagementAdjustment(UITranslator.GetString(Labels[preset]), adjustmentViewModel);
                        if (vm.Adjustments.LeftAdjustment != null)
                        {
                            vm.Adjustments.LeftAdjustment.PropertyChanged += AdjustmentOnPropertyChanged;
                        }
                        if (vm.Adjustments.RightAdjustment != null)
                        {
                            vm.Adjustments.RightAdjustment.PropertyChanged += AdjustmentOnPropertyChanged;
                        }

                        _viewModels.Add(vm);
                    }
                }
            }
            _viewModels.SupressNotification = false;
        }

        private void AdjustmentOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on either side counts, and nothing in this class sets HasChanges
            // back to false.
            HasChanges = true;
        }

        public bool HasChanges { get; private set; }

        /// <summary>
        /// Detaches the change handler before disposing each side's adjustment, so disposed objects
        /// no longer set HasChanges, then empties the list.
        /// </summary>
        private void ClearAdjustmentModels()
        {
            foreach (var viewModel in _viewModels)
            {
                if (viewModel.Adjustments.LeftAdjustment != null)
                {
                    viewModel.Adjustments.LeftAdjustment.PropertyChanged -= AdjustmentOnPropertyChanged;
                    viewModel.Adjustments.LeftAdjustment.Dispose();
                }
                if (viewModel.Adjustments.RightAdjustment != null)
                {
                    viewModel.Adjustments.RightAdjustment.PropertyChanged -= AdjustmentOnPropertyChanged;
                    viewModel.Adjustments.RightAdjustment.Dispose();
                }
            }

            _viewModels.Clear();
        }

        public ICommand CloseCommand { get; }

        public IEnumerable<MidFrequencyManagementAdjustment> ProgramViewModels
        {
            get { return _viewModels; }
        }
    }
}

/*
 * Shows two audiograms for one ear side by side, one from the hearing aid and one from the
 * fitting, and records whether the user answers Yes or No. The constructor stores both audiograms
 * along with the side, in-situ flag and fitting formula. The six curve properties read the
 * air-conduction, bone-conduction and uncomfortable-level spectra straight from the stored
 * audiograms on every get. Each command logs its own tracking event, sets Result and then raises
 * CloseCommandExecuted, so a host that closes on that event can already read the final answer.
 */
using ProFit.DataTracking;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Zenrovio.Shared.Framework.MVVM;
using System;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;
using Shared.Framework.MVVM;
using System.Diagnostics.CodeAnalysis;

namespace ProFit.Application.GlobalViews.Dialogs
{
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Legacy")]
    public class AudiogramConflictViewModel : PropertyChangedViewModel
    {
        /// <summary>
        /// Kept only as references; the curve getters read them again each time bindings ask.
        /// </summary>
        private readonly IAudiogram _hearingAidAudiogram;
        private readonly IAudiogram _fittingAudiogram;
        private DelegateCommand _okCommand;
        private DelegateCommand _cancelCommand;

        public AudiogramConflictViewModel(Side conflictSide, IAudiogram hearingAidAudiogram, bool haIsInSitu, string haFittingFormula, IAudiogram fittingAudiogram)
        {
            _hearingAidAudiogram = hearingAidAudiogram;
            _fittingAudiogram = fittingAudiogram;
            // The incoming Side is converted once here, so the view binds to a FittingSide and
            // never to the raw Side.
            ConflictSide = conflictSide.ToFittingSide();
            IsInSitu = haIsInSitu;
            HearingAidFittingFormula = haFittingFormula;
            OKCommand = new DelegateCommand(ExecuteOK);
            CancelCommand = new DelegateCommand(ExecuteCancel);
        }

        private void ExecuteCancel(object obj)
        {
            TrackData.TrackAudiogramConflictOfficeSystemClicked();
            // Result is set before the close event is raised, so a handler that reads Result on
            // close sees No.
            Result = Shared.Framework.MVVM.DialogResult.No;
            FireCloseCommandExecuted();
        }

        private void ExecuteOK(object obj)
        {
            TrackData.TrackAudiogramConflictHearingAidClicked();
            // Same order as the cancel path: Yes is stored before the close event is raised.
            Result = Shared.Framework.MVVM.DialogResult.Yes;
            FireCloseCommandExecuted();
        }

        public DialogResult Result { get; set; }

        public DelegateCommand OKCommand 
        {
            get
            {
                return _okCommand;
            }
            set
            {
                SetProperty(ref _okCommand, value, "OKCommand");
            }
        }

        public DelegateCommand CancelCommand 
        {
            get
            {
                return _cancelCommand;
            }
            set 
            {
                SetProperty(ref _cancelCommand, value, "CancelCommand");
            }
        }

        public event EventHandler CloseCommandExecuted;

        private void FireCloseCommandExecuted()
        {
            CloseCommandExecuted?.Invoke(this, EventArgs.Empty);
        }

        public void RefreshBindings()
        {
            // A null property name tells WPF that every property changed, so all six curve getters
            // are read again. The curve properties raise no change notifications of their own, so
            // a view sees changed audiogram data only after this call.
            OnPropertyChanged(null);
        }

        public FittingSide ConflictSide { get; private set; }

        public bool IsInSitu { get; private set; }

        public string HearingAidFittingFormula { get; private set; }

        public AudiogramSpectrum HearingAidACCurve
        {
            get { return _hearingAidAudiogram.AirConductionThresholds; }
        }

        public AudiogramSpectrum HearingAidUCLCurve
        {
            get { return _hearingAidAudiogram.UncomfortableLevel; }
        }

        public AudiogramSpectrum HearingAidBCLCurve
        {
            get { return _hearingAidAudiogram.BoneConductionThresholds; }
        }

        public AudiogramSpectrum FittingACCurve
        {
            get { return _fittingAudiogram.AirConductionThresholds; }
        }

        public AudiogramSpectrum FittingUCLCurve
        {
            get { return _fittingAudiogram.UncomfortableLevel; }
        }

        public AudiogramSpectrum FittingBCLCurve
        {
            get { return _fittingAudiogram.BoneConductionThresholds; }
        }
    }
}

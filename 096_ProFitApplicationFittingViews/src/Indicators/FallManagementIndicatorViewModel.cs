/*
 * Abstract base for fall-management indicator view models that adds a phone-type choice and popup
 * state to a force-enableable multi-indicator. Two commands set these bindable flags, and changing
 * the force-enabled flag raises the availability event.
 */
using System;
using ProFit.Application.FittingLogicCore.Indicators;
using Zenrovio.Shared.Framework.MVVM;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.Indicators
{
    public abstract class FallManagementIndicatorViewModel : CanBeForceEnabledCompositeMultiIndicatorViewModel
    {
        private bool _isPhoneiOS;
        private bool _showCellPhoneChoicePopup;
        private bool _isForceEnabled;

        protected FallManagementIndicatorViewModel(FallManagementIndicatorModel model,
            IGenerateToneSequenceProvider generateToneSequenceProvider,
            IMediaPlayerService mediaPlayerService,
            IFittingViewModelContext context)
            : base(model, generateToneSequenceProvider, mediaPlayerService, context)
        {
            // The command's bool parameter goes straight into IsPhoneiOS.
            ChoosePhoneCommand = new DelegateCommand<bool>((param) =>
            {
                IsPhoneiOS = param;
            });
            // Only opens the popup; the parameter is ignored, and nothing in this class sets the
            // flag back to false.
            ShowCellPhoneChoicePopupCommand = new DelegateCommand((param) =>
            {
                ShowCellPhoneChoicePopup = true;
            });
        }

        public bool IsPhoneiOS
        {
            get => _isPhoneiOS;
            set => SetProperty(ref _isPhoneiOS, value);
        }

        public bool ShowCellPhoneChoicePopup
        {
            get => _showCellPhoneChoicePopup;
            set => SetProperty(ref _showCellPhoneChoicePopup, value);
        }

        public abstract bool IsIndicatorSupported { get; }

        public override bool IsForceEnabled
        {
            get => _isForceEnabled;
            set
            {
                // AvailabilityChanged is raised only when SetProperty reports a change, so
                // assigning the current value again notifies no listeners.
                if (SetProperty(ref _isForceEnabled, value))
                {
                    AvailabilityChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public ICommand ChoosePhoneCommand { get; set; }
        public ICommand ShowCellPhoneChoicePopupCommand { get; set; }
    }
}

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Windows.Input;
using PRINOZO.FCP.FirmwareServices.ToneGeneration;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.EAModel;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// Starts and stops a test tone on one instrument at the chosen frequency and level.
    /// </summary>
    public class ToneGenerationSideViewModel : ViewModelBase
    {
        #region Private Readonly Member Variables

        private readonly IFittingInstrument _fittingInstrument;

        private readonly IAcousticToneGenerator _toneGenerator;

        #endregion

        #region Public Properties

        public FittingSide FittingInstrumentSide => _fittingInstrument.Side.ToFittingSide();

        /// <summary>
        /// Boolean property that indicates whether or not a tone is currently being generated.
        /// </summary>
        public bool IsGeneratingTone
        {
            get => _isGeneratingTone;
            set
            {
                SetProperty(ref _isGeneratingTone, value);
            }
        }

        /// <summary>
        /// Integer property that indicates the level of the tone to generate.
        /// </summary>
        public int Level
        {
            get => _level;
            set
            {
                SetProperty(ref _level, value);
            }
        }

        /// <summary>
        /// Integer property that indicates the frequency of the tone to generate.
        /// </summary>
        public int Frequency
        {
            get => _frequency;
            set
            {
                SetProperty(ref _frequency, value);
            }
        }

        #endregion

        #region Commands

        #region ToggleToneGenerationCommand

        public ICommand ToggleToneGenerationCommand { get; }

        #endregion

        #endregion

        #region Private Member Variables

        /// <summary>
        /// Integer field that stores the level of the tone to generate.
        /// </summary>
        private int _level;

        /// <summary>
        /// Integer field that stores the frequency of the tone to generate.
        /// </summary>
        private int _frequency;

        /// <summary>
        /// Boolean field that stores whether or not a tone is currently being generated.
        /// </summary>
        private bool _isGeneratingTone;

        #endregion

        #region Constructor

        public ToneGenerationSideViewModel(IFittingInstrument fittingInstrument)
        {
            // Default level and frequency come from configuration and are read without range
            // checks.
            _level = FittingConfigManager.Instance.GetValue_asInt("ProFit.Application.TechnicalToolbox.ViewModels.ToneGenerationSideViewModel.Default.Level");
            _frequency = FittingConfigManager.Instance.GetValue_asInt("ProFit.Application.TechnicalToolbox.ViewModels.ToneGenerationSideViewModel.Default.Frequency");

            _fittingInstrument = fittingInstrument;
            // The generator cached here only decides whether the command is enabled; playback
            // resolves it again each time.
            _toneGenerator = _fittingInstrument?.MarketedHearingAidController?.HearingAidController?.GetComponent<IAcousticToneGenerator>();

            //Initiialize the commands this viewmodel handles.
            ToggleToneGenerationCommand = new DelegateCommand(ExecuteToggleToneGenerationCommand, CanExecuteToggleToneGenerationCommand);

            // Sends a stop at construction so the instrument and IsGeneratingTone start out
            // agreeing that no tone plays.
            ExecuteToggleToneGenerationCommand(false);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This method is called when the toggle tone generation button is clicked in the view.
        /// </summary>
        private void ExecuteToggleToneGenerationCommand(object shouldGenerateTone)
        {
            // Looked up through the communications manager on every call so the current device
            // model for this side is used.
            IAcousticToneGenerator toneGenerator = _fittingInstrument?.CommServices.CommunicationsManager.GetDeviceModel(_fittingInstrument.Side)?.MarketedHearingAidController?.HearingAidController.GetComponent<IAcousticToneGenerator>();

            // The command parameter must be a bool; any other value throws on this cast.
            var shouldGenerate = (bool) shouldGenerateTone;
            if (shouldGenerate)
            {
                // Blocks the UI thread until the instrument has acknowledged the start.
                toneGenerator?.StartToneAsync(Frequency, Level).AwaitSynchronously();
            }
            else
            {
                toneGenerator?.StopToneAsync().AwaitSynchronously();
            }

            // Set even when no generator was found, so the flag reflects the request rather than
            // confirmed playback.
            IsGeneratingTone = shouldGenerate;
        }
        
        /// <summary>
        /// This method determines whether or not tone generation can execute.
        /// </summary>
        private bool CanExecuteToggleToneGenerationCommand(object shouldGenerateTone)
        {
            // Enabled only when the electroacoustic model supports spectra and a generator was
            // found at construction.
            return _fittingInstrument.VirtualHearingAid?.ElectroAcousticModel?.
                       IsComponentSupported<IModelSpectrumProvider>(false) == true
                   && _toneGenerator != null;
        }

        #endregion
    }
}

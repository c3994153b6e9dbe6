/*
 * Declares the object that decorates the main fitting graph. It exposes the content to display and
 * is pointed at a FittingDirector. It applies and removes decorations and manages memory buttons,
 * painting and frequency highlights for each side. It also creates the adjustment decorators, each
 * from a shared VisualCuesMediatorManager. Because it extends IDisposable, its owner releases it
 * with Dispose.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.Application.FittingViews.Tinnitus;
using ProFit.Application.Main.Directors;
using ProFit.Application.Main.Patterns;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.Audiometer;
using System;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Interface that ties the main graph decorator to the fitting director, which manages
    /// graph hanging and other functions of the fitting screens.
    /// </summary>
    public interface IMainGraphDecorator : IDisposable
    {
        /// <summary>
        /// Content is typed as object, so a host must cast it to the view type it shows.
        /// </summary>
        object Content { get; }

        /// <summary>
        /// Replaces the FittingDirector that this decorator works against.
        /// </summary>
        void ResetDirector(FittingDirector fittingDirector);
        void UpdateOnInstrumentChanged();
        void Decorate();
        void UnDecorate();
        void SetBinauralSelectEnabled(bool value);
        void ChangeMemoryBalloonShowMode(FittingSide side, bool onlyShowCurrentItem);
        /// <summary>
        /// doOverride selects whether enabledState overrides the buttons' own state, unlike the
        /// plain setter below.
        /// </summary>
        void SetOverrideEnabledStateOfAllMemoryButtons(FittingSide side, bool enabledState, bool doOverride);
        void SetEnableStateOfAllMemoryButtons(FittingSide side, bool enabledState);
        void SetTinnitusCuesMediator(ITinnitusCuesMediator mediator);
        void SetMusicCuesMediator(IMusicCuesMediator mediator);

        void SuspendPainting();
        void ResumePainting();

        void ResyncDecorators();
        void RemoveStandardDecorations();
        void RestoreDefaultSupportedSide();

        /// <summary>
        /// Each highlight is overloaded to take either a cues update event's arguments or the
        /// VisualCuesMediator itself.
        /// </summary>
        void HighlightMulticurveFrequencies(VisualCuesUpdatedEventArgs e);
        void HighlightStandardFrequencies(VisualCuesUpdatedEventArgs e);
        void HighlightMulticurveFrequencies(VisualCuesMediator vcm);
        void HighlightStandardFrequencies(VisualCuesMediator vcm);

        /// <summary>
        /// Takes the audiometer managers for the given side and for the opposite side together.
        /// </summary>
        void SetAudiometerManager(InSituAudiometerManager sideAudiometerManager, FittingSide side, InSituAudiometerManager oppositeSideAudiometerManager);

        /// <summary>
        /// Each Create method builds one adjustment decorator bound to the given
        /// VisualCuesMediatorManager.
        /// </summary>
        IDecorator CreateBandAdjustmentDecorator(VisualCuesMediatorManager visualCuesMediatorManager);
        IDecorator CreateChannelAdjustmentDecorator(VisualCuesMediatorManager visualCuesMediatorManager);
        IDecorator CreateMaxOutputAdjustmentDecorator(VisualCuesMediatorManager visualCuesMediatorManager);
        IDecorator CreateSoundViewAdjustmentDecorator(VisualCuesMediatorManager visualCuesMediatorManager);
        IDecorator CreateWpfQuickFitPanelAdjustmentDecorator(VisualCuesMediatorManager visualCuesMediatorManager);
        IDecorator CreateFrequencyFittingPanelAdjustmentDecorator(VisualCuesMediatorManager visualCuesMediatorManager);
        IDecorator CreateFineTuningTablesPanelAdjustmentDecorator(VisualCuesMediatorManager visualCuesMediatorManager);

        /// <summary>
        /// The loudness decorator works on a single Side, needs an audiometer manager and
        /// IBeginInvoke, and returns the richer IVerifyLoudnessGraphDecorator.
        /// </summary>
        IVerifyLoudnessGraphDecorator CreateVerifyLoudnessDecorator(Side singleSide, IAudiometerManager audiometerManager, VisualCuesMediatorManager visualCuesMediatorManager, IBeginInvoke beginInvoke);
    }
}

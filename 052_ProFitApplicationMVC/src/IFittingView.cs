/*
 * A disposable fitting view typed by FittingModel, FittingController and FittingViewType. It also
 * reports feature support and handles prompts: audiogram and experience-level prompts return a
 * bool, alongside a voice-indicator download dialog and a memory-environment failure alert.
 */
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using System;

using ProFit.Framework.Communications;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.MVC
{
    public interface IFittingView : IView<FittingModel, FittingController, FittingViewType>, IDisposable
    {
        bool SupportsFeature(FittingFeatures feature);

        bool PromptToAcceptAudiogramChange(FittingSide side, ActionChangedType actionChangedType);

        bool PromptToAllowExperienceLevelChange(string message);

        void ShowVoiceIndicatorsDownloadDialog(VoiceIndicatorsDownloadManager.VoiceLanguageDownloadEventArgs e);

        void AlertToMemoryEnvironmentChangeFailure(string message);
    }
}

/*
 * Adapts one feature to the command machinery. BeginFeature starts the feature on a side across
 * the instrument pair and returns a binaural services handle, which EndFeature and CancelFeature
 * then take. Events report progress and completion with timeout information, and the proxy is
 * disposable.
 */
using System;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
namespace ProFit.Application.FittingLogicCore;

public interface IFeatureCommandProxy : IDisposable
{
    object FeatureParameter { get; set; }
    event EventHandler<TimedOutEventArgs> FeatureCommandCompleted;
    event EventHandler<FeatureCommandProgressArgs> ProgressEvent;

    /// <summary>
    /// Setter and getter, as methods, for whether pending commands are cancelled when one fails.
    /// </summary>
    void CancelPendingCommandsOnFailed(bool flag);
    bool IsInstrumentValidForFeature(IFittingInstrument fi);
    IBinauralFeatureCommandServices BeginFeature(Pair<IFittingInstrument> fittingInstruments, FittingSide side);
    FeatureCommandCompletionResults EndFeature(IBinauralFeatureCommandServices featureCommandServices);
    void CancelFeature(IBinauralFeatureCommandServices featureCommandServices);
    FeatureCommandCompletionResults GetFailedCompletionResults(FittingSide side);
    string GetUnexpectedErrorMessage();
    bool IsCancelPendingCommandsOnFailed();
}

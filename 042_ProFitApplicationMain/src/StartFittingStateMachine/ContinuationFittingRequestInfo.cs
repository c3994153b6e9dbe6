/*
 * Immutable record of a continuation fitting request, holding the fitting type, a pair of aids to
 * start, the office-system session, a pair of saved session data and, optionally, the fitting type
 * being continued from. Every value is set once in the constructor and only read afterwards.
 */
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.Interfaces;
using ProFit.OfficeSystem;

namespace ProFit.Application.Main.StartFittingStateMachine
{
    public class ContinuationFittingRequestInfo
    {
        public ContinuationFittingRequestInfo(FittingType fittingType, IReadOnlyPair<IStartFittingAid> startFittingAids, IOfficeSystemFittingSession session, IReadOnlyPair<ISavedSessionHearingAidData> swapFitSessionData, FittingType? continuationFromFittingType)
        {
            FittingType = fittingType;
            StartFittingAids = startFittingAids;
            Session = session;
            // The constructor's swapFitSessionData argument is exposed under the name SessionData.
            SessionData = swapFitSessionData;
            ContinuationFromFittingType = continuationFromFittingType;
        }

        public IOfficeSystemFittingSession Session { get; }
        public IReadOnlyPair<ISavedSessionHearingAidData> SessionData { get; }
        public FittingType FittingType { get; }
        public FittingType? ContinuationFromFittingType { get; }
        public IReadOnlyPair<IStartFittingAid> StartFittingAids { get; }
    }

}

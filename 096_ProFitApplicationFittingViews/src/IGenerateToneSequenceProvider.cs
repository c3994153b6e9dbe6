/*
 * Sets an indicator group name and a voice flag for each side, and exposes the command executor
 * that generates tone sequences.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews
{
    public interface IGenerateToneSequenceProvider
    {
        void SetIndicatorGroupName(Side side, string indicatorGroupName);
        void SetIsVoice(Side side, bool isVoice);

        IFeatureCommandExecutor ToneSequenceGenerator { get; }
    }
}

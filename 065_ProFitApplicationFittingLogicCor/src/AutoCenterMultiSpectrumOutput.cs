/*
 * Multi-spectrum output centering that adds nothing to its base class.
 */
namespace ProFit.Application.FittingLogicCore;

public class AutoCenterMultiSpectrumOutput : AutoCenterMultiSpectrumGainAndOutputBase
{
}

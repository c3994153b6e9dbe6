/*
 * Multi-spectrum gain centering that differs from its base only by a YAxisFloor of -20.
 */
namespace ProFit.Application.FittingLogicCore;

public class AutoCenterMultiSpectrumGain : AutoCenterMultiSpectrumGainAndOutputBase
{
    public override int YAxisFloor { get => -20; }
}

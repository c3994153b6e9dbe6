/*
 * Five strategies, each pairing a left and a right auto-center of the same kind with the side
 * handling in AutoCenterStrategyBase. Each strategy creates its two instances once, so values
 * computed for an ear persist between calls until they are recomputed. The two ears never share an
 * instance. The classes differ only in which auto-center type they hold.
 */
namespace ProFit.Application.FittingLogicCore;

public class AutoCenterGainGraphingStrategy : AutoCenterStrategyBase
{
    /// <summary>
    /// Separate per-ear instances are needed because binaural negotiation reads the fields of both
    /// sides and writes the agreed window into one of them.
    /// </summary>
    private readonly AutoCenterGain _leftAutoCenterGain = new AutoCenterGain();
    private readonly AutoCenterGain _rightAutoCenterGain = new AutoCenterGain();

    public AutoCenterGainGraphingStrategy(FittingDataManager dataManager) : base(dataManager)
    {
    }

    protected override AutoCenterBase LeftAutoCenter => _leftAutoCenterGain;

    protected override AutoCenterBase RightAutoCenter => _rightAutoCenterGain;
}

/// <summary>
/// Output curves, centered per ear by AutoCenterOutput, which also supplies a maximum-output curve.
/// </summary>
public class AutoCenterOutputGraphingStrategy : AutoCenterStrategyBase
{
    private readonly AutoCenterOutput _leftAutoCenterOutput = new AutoCenterOutput();
    private readonly AutoCenterOutput _rightAutoCenterOutput = new AutoCenterOutput();

    public AutoCenterOutputGraphingStrategy(FittingDataManager dataManager) : base(dataManager)
    {
    }

    protected override AutoCenterBase LeftAutoCenter => _leftAutoCenterOutput;

    protected override AutoCenterBase RightAutoCenter => _rightAutoCenterOutput;
}

/// <summary>
/// Verify curves, centered per ear by AutoCenterVerify.
/// </summary>
public class AutoCenterVerifyGraphingStrategy : AutoCenterStrategyBase
{
    private readonly AutoCenterVerify _leftAutoCenterVerify = new AutoCenterVerify();
    private readonly AutoCenterVerify _rightAutoCenterVerify = new AutoCenterVerify();

    public AutoCenterVerifyGraphingStrategy(FittingDataManager dataManager) : base(dataManager)
    {
    }

    protected override AutoCenterBase LeftAutoCenter => _leftAutoCenterVerify;

    protected override AutoCenterBase RightAutoCenter => _rightAutoCenterVerify;
}

/// <summary>
/// Multi-curve gain: each ear is centered directly from its current preset's spectrum.
/// </summary>
public class AutoCenterMulticurveGainGraphingStrategy : AutoCenterStrategyBase
{
    private readonly AutoCenterMultiSpectrumGain _leftAutoCenterMultiCurveGain = new AutoCenterMultiSpectrumGain();
    private readonly AutoCenterMultiSpectrumGain _rightAutoCenterMultiCurveGain = new AutoCenterMultiSpectrumGain();

    public AutoCenterMulticurveGainGraphingStrategy(FittingDataManager dataManager) : base(dataManager)
    {
    }

    protected override AutoCenterBase LeftAutoCenter => _leftAutoCenterMultiCurveGain;

    protected override AutoCenterBase RightAutoCenter => _rightAutoCenterMultiCurveGain;
}

/// <summary>
/// Multi-curve output, using one AutoCenterMultiSpectrumOutput per ear.
/// </summary>
public class AutoCenterMulticurveOutputGraphingStrategy : AutoCenterStrategyBase
{
    private readonly AutoCenterMultiSpectrumOutput _leftAutoCenterMultiCurveOutput = new AutoCenterMultiSpectrumOutput();
    private readonly AutoCenterMultiSpectrumOutput _rightAutoCenterMultiCurveOutput = new AutoCenterMultiSpectrumOutput();

    public AutoCenterMulticurveOutputGraphingStrategy(FittingDataManager dataManager) : base(dataManager)
    {
    }

    protected override AutoCenterBase LeftAutoCenter => _leftAutoCenterMultiCurveOutput;

    protected override AutoCenterBase RightAutoCenter => _rightAutoCenterMultiCurveOutput;
}

/*
 * Picks and runs the auto-center strategy that matches the kind of display curves being graphed.
 * The constructor maps each curve type to one strategy built over the shared FittingDataManager.
 * Both CalculateAutoCenter methods look up typeof(T), run that strategy and return it, so the
 * caller can read its limits and later call ApplyCriteriaRules on it. Strategies are reused across
 * calls, so their per-ear state carries over.
 */
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore;

public class AutoCenterStrategyHandler
{
    private AutoCenterGainGraphingStrategy m_gainGraphingStrategy;
    private AutoCenterMulticurveGainGraphingStrategy m_multicurveGainGraphingStrategy;
    private AutoCenterOutputGraphingStrategy m_outputGraphingStrategy;
    private AutoCenterVerifyGraphingStrategy m_verifyGraphingStrategy;
    private AutoCenterMulticurveOutputGraphingStrategy m_multicurveOutputGraphingStrategy;

    /// <summary>
    /// Keyed by the compile-time type argument, not by the runtime type of the curves passed in.
    /// </summary>
    private readonly Dictionary<Type, AutoCenterStrategyBase> _autoCenterStrategies = new Dictionary<Type, AutoCenterStrategyBase>();

    public AutoCenterStrategyHandler(FittingDataManager dataManager)
    {
        // Must be assigned before the property reads below, because each getter passes it to the
        // strategy it creates.
        FittingDataManager = dataManager;
        // Reading each property here creates its strategy, so all five exist once construction
        // finishes.
        _autoCenterStrategies[typeof(ModelOutputSpectrums)] = OutputGraphingStrategy;
        _autoCenterStrategies[typeof(ModelGainSpectrums)] = GainGraphingStrategy;
        _autoCenterStrategies[typeof(ModelMultispectrumOutputSpectrums)] = MulticurveOutputGraphingStrategy;
        _autoCenterStrategies[typeof(ModelMultispectrumGainSpectrums)] = MulticurveGainGraphingStrategy;
        _autoCenterStrategies[typeof(VerifyLoudnessSpectrums)] = VerifyGraphingStrategy;
    }

    protected FittingDataManager FittingDataManager { get; private set; }

    private AutoCenterGainGraphingStrategy GainGraphingStrategy
    {
        get
        {
            // Creates the strategy on first read and returns the same instance afterwards.
            m_gainGraphingStrategy = m_gainGraphingStrategy ?? new AutoCenterGainGraphingStrategy(FittingDataManager);
            return m_gainGraphingStrategy;
        }
    }

    private AutoCenterMulticurveGainGraphingStrategy MulticurveGainGraphingStrategy
    {
        get
        {
            m_multicurveGainGraphingStrategy = m_multicurveGainGraphingStrategy ?? new AutoCenterMulticurveGainGraphingStrategy(FittingDataManager);
            return m_multicurveGainGraphingStrategy;
        }
    }

    private AutoCenterOutputGraphingStrategy OutputGraphingStrategy
    {
        get
        {
            m_outputGraphingStrategy = m_outputGraphingStrategy ?? new AutoCenterOutputGraphingStrategy(FittingDataManager);
            return m_outputGraphingStrategy;
        }
    }


    private AutoCenterVerifyGraphingStrategy VerifyGraphingStrategy
    {
        get
        {
            m_verifyGraphingStrategy = m_verifyGraphingStrategy ?? new AutoCenterVerifyGraphingStrategy(FittingDataManager);
            return m_verifyGraphingStrategy;
        }
    }

    private AutoCenterMulticurveOutputGraphingStrategy MulticurveOutputGraphingStrategy
    {
        get
        {
            m_multicurveOutputGraphingStrategy = m_multicurveOutputGraphingStrategy ?? new AutoCenterMulticurveOutputGraphingStrategy(FittingDataManager);
            return m_multicurveOutputGraphingStrategy;
        }
    }

    public AutoCenterStrategyBase CalculateAutoCenter<T>(
        IFittingInstrument leftFi,
        IFittingInstrument rightFi,
        ITarget leftTarget,
        ITarget rightTarget,
        T leftDisplayCurves,
        T rightDisplayCurves)
        where T : IModelSpectrums
    {
        // Uses T, so a call where T is IModelSpectrums, or any type not in the map, finds no
        // strategy.
        var key = typeof(T);
        if (_autoCenterStrategies.TryGetValue(key, out var strategy))
        {
            strategy.CalculateAutoCenter(leftFi, rightFi, leftTarget, rightTarget, leftDisplayCurves, rightDisplayCurves);
        }

        // Null when no strategy is registered for T, in which case nothing is computed.
        return strategy;
    }

    public AutoCenterStrategyBase CalculateAutoCenter<T>(
        Spectrum leftSoftTarget,
        Spectrum leftLoudTarget,
        Spectrum rightSoftTarget,
        Spectrum rightLoudTarget,
        T leftDisplayCurves,
        T rightDisplayCurves)
        where T : IModelSpectrums
    {
        var key = typeof(T);
        if (_autoCenterStrategies.TryGetValue(key, out var strategy))
        {
            strategy.CalculateAutoCenter(leftSoftTarget, leftLoudTarget, rightSoftTarget, rightLoudTarget, leftDisplayCurves, rightDisplayCurves);
        }

        // Null for an unregistered T, exactly as in the ITarget overload.
        return strategy;
    }
}

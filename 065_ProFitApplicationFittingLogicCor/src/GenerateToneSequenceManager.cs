/*
 * Holds per-side tone settings: an indicator group name and a voice flag. It also builds, on first
 * request, a FeatureCommandExecutor over the left and right instruments. The executor's binaural
 * proxy wraps two IndicatorAccessCommandProxy instances, each given this manager. Dispose releases
 * the executor only if it was built.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;
using ProFit.Framework.Communications;
using PRINOZO.VirtualFitting.Features.CROS;
using Shared.Framework.Components;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using PRINOZO.Common.ComponentFramework;

namespace ProFit.Application.FittingLogicCore
{
  public class GenerateToneSequenceManager
  {
    private readonly FittingDataManager _fittingDataManager;
    private FeatureCommandExecutor _ToneSequenceGenerator;
    /// <summary>
    /// Both sides start unset (null names, false voice flags) until the setters run.
    /// </summary>
    private readonly Pair<string> _indicatorGroupNames = new Pair<string>(null, null);
    private readonly Pair<bool> _isVoices = new Pair<bool>(false, false);
    /// <summary>
    /// constructor
    /// </summary>
    public GenerateToneSequenceManager(FittingDataManager fittingDataManager)
    {
      _fittingDataManager = fittingDataManager;
    }

    /// <summary>
    /// The feature command executor that will handle the responses
    /// </summary>
    public FeatureCommandExecutor ToneSequenceGenerator
    {
      get
      {
        // Built on first access. The instruments present at that moment are the ones captured.
        if (_ToneSequenceGenerator == null)
        {
          var rightSide = _fittingDataManager.Instruments.Right;
          // Evaluates to null when there is no right instrument, hearing aid or CROS feature. Null
          // is not Receiver, so the sequence then does not start on the right.
          var crosType = rightSide?.VirtualHearingAid?.GetComponent<ICrosFeature>()?.CrosDeviceType;
          var binauralCommand = new BinauralFeatureCommandProxy(new IndicatorAccessCommandProxy(this), new IndicatorAccessCommandProxy(this))
          {
            IsBinauralStartedWithRightSide = crosType == CrosDeviceType.Receiver
          };
          _ToneSequenceGenerator = new FeatureCommandExecutor(_fittingDataManager.Instruments.Left, _fittingDataManager.Instruments.Right, binauralCommand);
        }
        return _ToneSequenceGenerator;
      }
    }

    /// <summary>
    /// Set the indicator group name for a particular side
    /// </summary>
    public void SetIndicatorGroupName(Side side, string indicatorGroupName)
    {
      // Stored per side and returned by the internal getter. The proxies built above receive this
      // same manager instance.
      _indicatorGroupNames.SetValue(side, indicatorGroupName);
    }

    internal string GetIndicatorGroupName(Side side)
    {
      return _indicatorGroupNames.GetValue(side);
    }

    /// <summary>
    /// To support voicing
    /// </summary>
    public void SetIsVoice(Side side, bool isVoice)
    {
      _isVoices.SetValue(side, isVoice);
    }
    internal bool GetIsVoice(Side side)
    {
      return _isVoices.GetValue(side);
    }

    internal void Dispose()
    {
      // Does nothing if ToneSequenceGenerator was never accessed.
      _ToneSequenceGenerator?.Dispose();
    }
  }
}

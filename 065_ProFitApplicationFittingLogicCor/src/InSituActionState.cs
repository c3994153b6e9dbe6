/*
 * Bundles the change-target state and the best-fit state with one flag for each, recording whether
 * the audiogram is dirty for it. Because it is a struct with public fields, copies are independent
 * and fields are set directly.
 */
namespace ProFit.Application.FittingLogicCore
{
  internal struct InSituActionState
  {
    public InSituActionState(InSituChangeTargetState inSituChangeTargetState, InSituBestFitState inSituBestFitState, bool audiogramIsDirtyForChangeTargets, bool audiogramIsDirtyForBestFit)
    {
      InSituChangeTargetState = inSituChangeTargetState;
      InSituBestFitState = inSituBestFitState;
      this.AudiogramIsDirtyForChangeTargets = audiogramIsDirtyForChangeTargets;
      this.AudiogramIsDirtyForBestFit = audiogramIsDirtyForBestFit;
    }

    public InSituChangeTargetState InSituChangeTargetState;
    public InSituBestFitState InSituBestFitState;
    public bool AudiogramIsDirtyForChangeTargets;
    public bool AudiogramIsDirtyForBestFit;
  }
}

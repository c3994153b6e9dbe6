/*
 * Reports whether a live or stored self-check result exists on an instrument, and clears that
 * result side by side, refreshing each side's view afterwards.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.Managers.AcousticOptionsAffectedFeatures;

public class SelfCheckAffectedFeature : AffectedFeatureBase
{
    public SelfCheckAffectedFeature(IReadOnlyPair<IFittingInstrument> instruments)
        : base(instruments)
    {   
    }

    public override string FeatureDisplayName => UITranslator.GetString(ProFitStringKeys.IDCWindow_SelfCheckMenuItem_Accessibility_Description);
    public override AffectedFeatureType AffectedFeatureType => AffectedFeatureType.Clearance;

    public override Task ClearFeatureForSidesAsync(FittingSide sidesToClear)
    {
        // The side mask is split into single sides, so each instrument is cleared on its own.
        foreach (Side side in sidesToClear.GetSingleDormerex2SideIterator())
        {
            // After the clear command starts, the side manager is refreshed so that it reflects
            // the cleared result.
            SupportedInstruments[side].FittingDataManager.SelfDiagnosisManager.ClearResultCommandManager.Begin(side.ToFittingSide());
            SupportedInstruments[side].SelfDiagnosisSideManager.Refresh();
        }
        
        return Task.CompletedTask;
    }

    public override bool NeedToClearFeatureData(IFittingInstrument fittingInstrument)
    {
        // Instruments chosen from simulation never carry a self-check result to clear.
        if (fittingInstrument.Source == FittingInstrumentSource.ChosenFromSimulation)
        {
            return false;
        }

        // The status is read fresh, not from cache. The flag is true when the instrument cannot
        // reach a live device.
        SelfDiagnosisManager.SelfDiagnosisStatus result =
            fittingInstrument.SelfDiagnosisSideManager.GetNonCachedSelfDiagnosisStatus(!fittingInstrument.CanCommunicateWithLiveInstrument);
      
        // Only a Pass or Fail result counts as data to clear. Any other status returns false.
        return result is SelfDiagnosisManager.SelfDiagnosisStatus.Pass or SelfDiagnosisManager.SelfDiagnosisStatus.Fail;
    }
}

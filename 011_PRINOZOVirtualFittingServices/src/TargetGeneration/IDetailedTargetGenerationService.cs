using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration
{
    /// <summary>
    /// A target generation service that also hands out the steps a target was calculated in (the technical toolbox
    /// shows them).
    /// </summary>
    public interface IDetailedTargetGenerationService
    {
        IDetailedTarget GenerateDetailedTarget(int presetIndex, IReadOnlyList<int> inputLevels,
            CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType, int? binauralCorrectionOverride = null,
            FittingFormulaName fittingFormulaNameOverride = null, EnvironmentName environmentOverride = null);
    }
}

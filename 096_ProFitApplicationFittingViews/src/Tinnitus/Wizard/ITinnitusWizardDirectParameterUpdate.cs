#nullable enable

using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingViews.Tinnitus.Wizard;

public interface ITinnitusWizardDirectParameterUpdate
{
    /// <summary>
    /// Digital levels of the tinnitus bands, one entry per band.
    /// </summary>
    int[] GetTinnitusBandDigitalLevels();

    /// <summary>
    /// Get the acoustic levels of the tinnitus bands
    /// </summary>
    /// <param name="couplerMode">When in DORMEREX, this coupler mode is requested. Any other platform version returns the coupler mode indicated on the device by ComComponent.</param>
    double[] GetTinnitusBandAcousticLevels(CouplerMode? couplerMode = null);

    /// <summary>
    /// Each of the three apply methods sets the chosen bands and mutes every other band.
    /// </summary>
    Task ApplyAdjustmentLevelsMutingOtherBandsAsync(IEnumerable<int> bands);

    Task ApplyMMLLevelsMutingOtherBandsAsync(IEnumerable<int> bands);

    Task ApplyMDLLevelsMutingOtherBandsAsync(IEnumerable<int> bands);

    /// <summary>
    /// Mutes all tinnitus bands.
    /// </summary>
    Task MuteTinnitusBandsAsync();
}

/*
 * Declares a service that, per preset and coupler mode, gives the custom tinnitus stimulus's
 * minimum detection and minimum masking levels as acoustic level lists, with one change event for
 * each kind of level.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// The custom tinnitus stimulus measurements as acoustic levels rather than digital ones.
    /// </summary>
    public interface ITinnitusCustomAcousticStimulusService : IVirtualFittingService, IDependencyResolutionListener
    {
        IReadOnlyList<double> GetMinimumDetectionLevelsForCouplerMode(CouplerMode couplerMode, int presetIndex);

        IReadOnlyList<double> GetMinimumMaskingLevelsForCouplerMode(CouplerMode couplerMode, int presetIndex);

        event EventHandler MinimumDetectionLevelsChanged;

        event EventHandler MinimumMaskingLevelsChanged;
    }
}

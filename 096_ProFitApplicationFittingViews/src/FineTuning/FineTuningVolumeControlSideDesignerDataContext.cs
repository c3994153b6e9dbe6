/*
 * Holds sample data for one side of the volume control view at design time, as plain settable
 * properties that raise no change notifications.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FineTuning
{
    public class FineTuningVolumeControlSideDesignerDataContext
    {
        public AvailableVolumeControlAdjustmentTypes AvailableVolumeControlAdjustmentTypes { get; set; }

        public FittingSide Side { get; set; }

        public bool IsStarNormalMemoryActive { get; set; }

        public double ThermometerHeightPercentage { get; set; }
    }
}

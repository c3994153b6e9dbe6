using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.Environments
{
    /// <summary>
    /// Provides an interface to on object responsible for processing environment levels for a given new preset,
    /// based on a compliment of parameter groups defined by the concrete implementors.
    /// </summary>
    public interface IEnvironmentsSubService : IVirtualFittingSubService, IVirtualFittingService, ISortableByType
    {
        /// <summary>
        /// Identifies whether this sub process applies changes at target match time.
        /// This allows sub processes to decide whether to apply their environment changes
        /// at target match-only time or SN Layer-10 apply time.
        /// </summary>
        bool ApplyChangesOnTargetMatch { get; }

        /// <summary>
        /// Sets environment levels to the specified preset.
        /// </summary>
        /// <param name="targetPresetIndex">Destination preset instance to modify.</param>
        /// <param name="starNormalPresetIndex">Starnormal preset instance to use as an offset source.</param>
        /// <param name="targetMatchOnly">Indicates when this call is simply a TargetMatch-only operation.</param>
        /// <param name="allowPositionChanges">Indicates whether to ignore any position requests. This is useful when SN and layer 10 environments need 
        /// to be synchronized initially, and the layer 10 only needs a raw copy of the values from the SN layer.</param>
        void ApplyEnvironmentChanges(int targetPresetIndex, int starNormalPresetIndex, bool targetMatchOnly = false, bool allowPositionChanges = true);
    }
}

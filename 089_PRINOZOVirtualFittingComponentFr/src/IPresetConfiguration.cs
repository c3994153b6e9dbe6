using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// The capabilities of each preset index of a product, with the indexes grouped by capability.
    /// </summary>
    public interface IPresetConfiguration : IReadOnlyDictionary<int, PresetInfo>
    {
        IReadOnlyCollection<int> ProductPresets { get; }

        IReadOnlyCollection<int> FittingPresets { get; }

        IReadOnlyCollection<int> MobilePresets { get; }

        IReadOnlyCollection<int> AutoStreamingPresets { get; }
    }
}

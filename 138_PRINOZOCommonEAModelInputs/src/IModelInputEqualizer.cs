using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// The equalizer settings of each preset, keyed by input source.
    /// </summary>
    public interface IModelInputEqualizer : IModelChangeNotifier
    {
        IReadOnlyDictionary<MecoModelInputSource, IModelInputEqualizerPreset> EqualizerPresets { get; }
    }
}

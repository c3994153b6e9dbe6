using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// One preset's equalizer: a slider gain per channel, applied only when switched on.
    /// </summary>
    public interface IModelInputEqualizerPreset : IModelChangeNotifier
    {
        bool ApplyEqualizerSliderGain { get; }

        IReadOnlyList<double> EqualizerSliderGain { get; }
    }
}

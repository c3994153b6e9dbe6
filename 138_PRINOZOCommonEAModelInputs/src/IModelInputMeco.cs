using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// The compression settings of the preset based memories, and the curves all of them share.
    /// </summary>
    public interface IModelInputMeco : IModelChangeNotifier
    {
        IReadOnlyDictionary<MecoModelInputSource, IModelInputMecoPreset> MecoPresets { get; }

        IReadOnlyList<double> FullOnGainShaping { get; }

        IReadOnlyList<double> DirectionalGainLimit { get; }
    }
}

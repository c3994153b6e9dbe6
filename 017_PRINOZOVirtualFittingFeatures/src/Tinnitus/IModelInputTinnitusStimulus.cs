using System.Collections.Generic;
using PRINOZO.Common.EAModel;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// The tinnitus stimulus of every preset, keyed by preset index, as the acoustic model reads it.
    /// </summary>
    public interface IModelInputTinnitusStimulus : IModelChangeNotifier
    {
        IReadOnlyDictionary<int, IModelInputTinnitusPresetStimulus> TinnitusPresets { get; }
    }
}

using System.Collections.Generic;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// The tinnitus stimulus of one preset as the acoustic model reads it.
    /// </summary>
    public interface IModelInputTinnitusPresetStimulus : IHasPresetIndex, IModelChangeNotifier
    {
        IEnumerable<int> TinnitusTherapySubBandShaping { get; }
    }
}

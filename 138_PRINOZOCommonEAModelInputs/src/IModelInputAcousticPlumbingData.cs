using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// The gain of the acoustic plumbing (tubing, dome, vent) between the receiver and the ear.
    /// </summary>
    public interface IModelInputAcousticPlumbingData : IModelChangeNotifier
    {
        Spectrum AcousticPlumbingItemGain { get; }
    }
}

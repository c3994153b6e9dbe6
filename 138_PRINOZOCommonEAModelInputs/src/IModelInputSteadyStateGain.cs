using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// The shaping offset of the acoustic damper per channel.
    /// </summary>
    public interface IModelInputSteadyStateGain : IModelChangeNotifier
    {
        IReadOnlyList<double> AcousticDamperShapingOffset { get; }
    }
}

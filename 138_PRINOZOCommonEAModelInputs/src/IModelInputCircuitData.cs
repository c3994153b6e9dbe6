using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// The measured responses and gains of the hearing aid's circuit.
    /// </summary>
    public interface IModelInputCircuitData : IModelChangeNotifier
    {
        Spectrum CircuitInputResponse { get; }

        Spectrum CircuitOutputResponse { get; }

        double PreAmplifierGain { get; }

        double DecimationFilter { get; }
    }
}

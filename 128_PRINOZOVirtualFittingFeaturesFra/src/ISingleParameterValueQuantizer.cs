/*
 * Snaps single parameter values to a quantum; HasQuantumValue says whether one exists.
 */
namespace PRINOZO.VirtualFitting.Features.Framework
{
    public interface ISingleParameterValueQuantizer<T>
    {
        T Quantize(T parameterValue);

        bool HasQuantumValue { get; }

        T QuantumValue { get; }
    }
}

using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.Soundpoint
{
    /// <summary>
    /// Derives the evaluator parameters that a soundpoint writes beside the transformed RAM parameters.
    /// </summary>
    public interface IResponsePointEvaluatorParameterProvider
    {
        DigitalInstrumentValues GetParameterValues(InstrumentValues mecoInstrumentValues, int presetIndex);
    }
}

using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// The microphone linearity correction per channel measured at calibration.
    /// </summary>
    public interface IModelInputMicrophoneLinearity : IModelChangeNotifier
    {
        IReadOnlyList<double> CalMicrophoneLinearity { get; }
    }
}

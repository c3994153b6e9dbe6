using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// The receiver response measured at calibration, on the model's input grid.
    /// </summary>
    public interface IModelInputCalibrationExtension : IModelChangeNotifier
    {
        IReadOnlyList<double> ReceiverResponse { get; }
    }
}

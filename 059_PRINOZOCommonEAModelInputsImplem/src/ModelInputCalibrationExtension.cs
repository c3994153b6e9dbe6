/*
 * Holds the receiver response list and raises ModelChanged tagged Memory1 when a different list
 * instance is assigned; the definition constructor starts it as a zero array with one entry per
 * definition point.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    public class ModelInputCalibrationExtension : IModelInputCalibrationExtension, IModelChangeNotifier
    {
        private IReadOnlyList<double> _receiverResponse;

        public ModelInputCalibrationExtension()
        {
            ReceiverResponse = null;
        }
        public ModelInputCalibrationExtension(SpectrumDefinition definition)
        {
            ReceiverResponse = new double[definition.Count];
        }

        public IReadOnlyList<double> ReceiverResponse
        {
            get => _receiverResponse;
            set
            {
                // Compares references only: a new list with identical values still raises the
                // event, while reassigning the same list raises nothing.
                if (ReferenceEquals(_receiverResponse, value))
                    return;
                _receiverResponse = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }

        public event EventHandler<ModelChangedEventArgs> ModelChanged;
    }
}

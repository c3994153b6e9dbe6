using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using System.Collections.Generic;

namespace PRINOZO.Fitting.Services.AnsiTest
{
    /// <summary>
    /// This is the all the of inputs and outputs associated with a virtual fitting aid at a point in time.  
    /// </summary>
    public class VirtualFittingAidState
    {
        protected ReadOnlyModeledInstrumentValues _readOnlyModeledInstrumentValues;

        public VirtualFittingAidState(ReadOnlyModeledInstrumentValues values)
        {
            // Copied so the snapshot is independent of the caller's instance.
            _readOnlyModeledInstrumentValues = new ReadOnlyModeledInstrumentValues(values);
        }

        public VirtualFittingAidState()
        {
            _readOnlyModeledInstrumentValues = new ReadOnlyModeledInstrumentValues();
        }

        public int Count => _readOnlyModeledInstrumentValues.Count;

        /// <summary>
        /// Threshold sits a little under the expected count so small changes in the parameter set
        /// still pass.
        /// </summary>
        public bool AppearsValid => Count > 450; // There are currently about 480 virtual parameters

        public ReadOnlyModeledInstrumentValues ToReadOnlyModeledInstrumentValues() => _readOnlyModeledInstrumentValues;

        public ModeledInstrumentValues ToModeledValues(IElectroAcousticModel eaModel) => _readOnlyModeledInstrumentValues.ToModeledValues(eaModel);

        public DigitalInstrumentValues ToDigitalValues() => _readOnlyModeledInstrumentValues.ToDigitalValues();

        /// <summary>
        /// There is no "TryAdd" on InstrumentValues.  Add throws an exception if the parameter is already present
        /// but, TryAdd overwrites the existing values with those from otherVirtualAidState
        /// This is unlike the DORMEREX1 implementation of "VirtualFittingAidState"
        /// </summary>
        /// <param name="otherVirtualAidState"></param>
        public void AddIfNotPresent(VirtualFittingAidState otherVirtualAidState)
        {
            // A copy of the other state's collection, so the other state stays as it was.
            var readOnlyModeledInstrumentValues = new ReadOnlyModeledInstrumentValues(otherVirtualAidState._readOnlyModeledInstrumentValues);
            // Values from this state are added over the other's, so for a parameter present in
            // both this state's value wins; parameters only in the other are gained.
            readOnlyModeledInstrumentValues.AddRange(_readOnlyModeledInstrumentValues);
            _readOnlyModeledInstrumentValues = readOnlyModeledInstrumentValues;
        }
    }
}

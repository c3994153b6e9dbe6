using PRINOZO.Common.ComponentFramework;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.FCP.FirmwareServices.RealTimeData;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System;
using System.Linq;

namespace PRINOZO.Fitting.Services.RealTime.Implementation
{
    /// <summary>
    /// A service that provides up-to-date real time data, read on demand from the hearing aid
    /// (use method: 'GetRealTimeSnapshot').
    ///
    /// The responsibility for calling 'Dispose' is with the caller.
    /// </summary>
    public class RealTimeService : RealTimeProviderBase, IRealTimeService
    {
        [NeedsDependency(Required = false)]
        private readonly IRealTimeDataProvider _realTimeDataProvider;

        private IRealTimeDataReader _realTimeDataReader;

        public RealTimeService(IChannelConfiguration channelConfiguration) : base(channelConfiguration)
        {
        }

        public IRealTimeData GetRealTimeSnapshot(CouplerMode couplerMode, FittingFormulaName fittingFormula, int presetIndex)
        {
            // An empty RealTimeData is returned when dependencies are missing, rather than null.
            var realTimeData = new RealTimeData();

            // This service can depend on optional providers. If they haven't been set we return early.
            if (ElectroAcousticModel == null || _realTimeDataProvider == null)
            {
                return realTimeData;
            }

            // The reader is opened on the first snapshot only and reused for later snapshots until
            // Dispose releases it.
            if (_realTimeDataReader == null)
            {
                _realTimeDataReader = _realTimeDataProvider.BeginReading();
            }

            var soundClassData = _realTimeDataReader.ReadSoundClassDataValues();

            double[] inputs, outputs;
            // Input and output levels are computed from the model, while InputLevelInDbSpl below
            // is copied straight from the device data.
            CalculateInputOutputLevels(couplerMode, fittingFormula, soundClassData.EstimatedInputLevel,
                soundClassData.GainPerChannel, presetIndex, out inputs, out outputs);

            realTimeData.EstimatedInputLevel = inputs;
            realTimeData.BandLevels = outputs;
            realTimeData.InputLevelInDbSpl = soundClassData.InputLevelInDbSpl;
            realTimeData.ActiveRealTimeEnvironments = soundClassData.ActiveRealTimeEnvironments;

            return realTimeData;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _realTimeDataReader != null)
            {
                _realTimeDataReader.Dispose();
                // The field is cleared so a second Dispose does nothing, and so a later snapshot
                // would open a new reader.
                _realTimeDataReader = null;
            }
        }
    }
}

/*
 * Picks the sound-class values out of a decoded real-time data set by parameter name. The
 * environment state and the broadband input level are checked for presence, and a missing one
 * throws InvalidOperationException. The input level is converted to decibels with
 * RealTimeDataCalculations, and the two list-valued parameters are copied to arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.FirmwareServices.RealTimeData.Implementation
{
    public class RealTimeSoundClassDataValues : IRealTimeSoundClassDataValues
    {
        public RealTimeSoundClassDataValues(DigitalInstrumentValues values)
        {
            // The identifier fields below are instance field initializers, so they are already set
            // when this constructor body runs.
            if (!values.ContainsKey(_activeEnvironmentsParameter))
                throw new InvalidOperationException("The parameter " + _activeEnvironmentsParameter.Name + " was not found.");
            ActiveRealTimeEnvironments = (RealTimeEnvironmentStates)values[_activeEnvironmentsParameter];

            if (!values.ContainsKey(_inputLevelInDbSplPartameter))
                throw new InvalidOperationException("The parameter " + _inputLevelInDbSplPartameter.Name + " was not found.");
            var inputLevelInDbSpl = (double)values[_inputLevelInDbSplPartameter];
            InputLevelInDbSpl = RealTimeDataCalculations.UnpackNegativeTuberFromS0i4f4ToDb(inputLevelInDbSpl);

            // These two values are read without a presence check, and the casts need them to be
            // List<double>.
            GainPerChannel = ((List<double>)values[_mecoFinalGainPartameter]).ToArray();
            EstimatedInputLevel = ((List<double>)values[_mecEnvelopePartameter]).ToArray();
        }

        public double InputLevelInDbSpl { get; }
        public RealTimeEnvironmentStates ActiveRealTimeEnvironments { get; }
        public IReadOnlyList<double> GainPerChannel { get; }
        public IReadOnlyList<double> EstimatedInputLevel { get; }

        ParameterIdentifier _activeEnvironmentsParameter =
                new ParameterIdentifier("RTD_EnvironmentAdaptationStatus");

        ParameterIdentifier _inputLevelInDbSplPartameter =
            new ParameterIdentifier("RTD_BroadbandInputLevel");

        ParameterIdentifier _mecEnvelopePartameter =
            new ParameterIdentifier("RTD_MECEnvelope");

        ParameterIdentifier _mecoFinalGainPartameter =
            new ParameterIdentifier("RTD_MECOFinalGain");
    }
}

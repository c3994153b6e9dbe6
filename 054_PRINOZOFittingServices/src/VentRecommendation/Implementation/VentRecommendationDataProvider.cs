/*
 * Supplies the vent recommendation algorithm with its measured inputs. Two sample lists, the
 * stimulus reference signal and the omni microphone's response to it, are read from device
 * parameters through one shared read helper. The max stable gain spectrum comes straight from the
 * feedback cancellation initialization setter. Neither dependency is checked in the constructor;
 * each getter handles a missing one instead.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.Fitting.Services.VentRecommendation.Implementation
{
    /// <summary>
    /// Provides the required data for the vent recommendation algorithm 1.
    /// </summary>
    public class VentRecommendationDataProvider : IVentRecommendationDataProvider
    {
        private readonly IDigitalParameterAccess _digitalParameterAccess;
        private readonly IFeedbackCancellationInitializationSetter _feedbackCancellationInitializationSetter;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="digitalParameterAccess"></param>
        /// <param name="feedbackCancellationInitializationSetter"></param>
        public VentRecommendationDataProvider(
            IDigitalParameterAccess digitalParameterAccess,
            IFeedbackCancellationInitializationSetter feedbackCancellationInitializationSetter)
        {
            // Both dependencies are stored as given with no null check, so a null here only shows
            // up later, when the getters read from it.
            _digitalParameterAccess = digitalParameterAccess;
            _feedbackCancellationInitializationSetter = feedbackCancellationInitializationSetter;
        }

        /// <inheritdoc/>
        public async Task<IReadOnlyList<double>> GetFeedbackCancellerStimulusAsync()
        {
            var parameterIdentifier = new ParameterIdentifier(
                "FbcCalibration", "FbcStimulusReferenceSignal");

            return await ReadListParameterAsync(parameterIdentifier)
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<IReadOnlyList<double>> GetMicrophoneResponseToFeedbackCancellerStimulusAsync()
        {
            var parameterIdentifier = new ParameterIdentifier("FbcCalibrationResults", "OmniMicFeedbackSignal");

            return await ReadListParameterAsync(parameterIdentifier).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public Spectrum GetMaxStableGain()
        {
            // The null-conditional makes this return null, instead of throwing, when no setter was
            // injected.
            return _feedbackCancellationInitializationSetter?.FbcOffOmni120PointSpectrum;
        }

        private async Task<IReadOnlyList<double>> ReadListParameterAsync(ParameterIdentifier parameterIdentifier)
        {
            IList<double> returnedValues = null;
            // Without parameter access no read is made, so returnedValues is still null when it
            // reaches AsReadOnlyList.
            if (_digitalParameterAccess != null)
            {
                var readResult = await _digitalParameterAccess
                    .ReadValuesAsync(new[] { parameterIdentifier }, true, true).ConfigureAwait(false);

                // Only the first result value is taken because exactly one identifier was
                // requested. The cast throws InvalidCastException if that value is not an
                // IList<double>.
                returnedValues = (IList<double>)readResult.Values.First();
            }

            return returnedValues.AsReadOnlyList();
        }
    }
}

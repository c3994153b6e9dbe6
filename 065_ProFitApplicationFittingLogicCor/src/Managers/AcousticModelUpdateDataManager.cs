using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

namespace ProFit.Application.FittingLogicCore.Managers
{
    /// <summary>
    /// Manages the data that is to be used by the AcousticModelUpdateDataView.
    /// This data includes the original average response, the pre-adjustment average
    /// response, the post-adjustment average response, the update type, and whether or
    /// not updates are being made.
    /// </summary>
    public class AcousticModelUpdateDataManager
    {
        /// <summary>
        /// Every cache method reads the current model response from this instrument, so values
        /// reflect the aid's state at the moment of the call.
        /// </summary>
        private IFittingInstrument _instrument;

        /// <summary>
        /// Constructs an <see cref="AcousticModelUpdateDataManager"/> containing all
        /// of the original, pre-adjustment, and post-adjustment
        /// </summary>
        /// <param name="instrument">The fitting instrument for a side.</param>
        public AcousticModelUpdateDataManager(IFittingInstrument instrument)
        {
            _instrument = instrument;
        }

        /// <summary>
        /// An event that will be fired anytime the CurrentState property is modified as
        /// a result of a method call on this class. This event will fire after a cache
        /// method or a reset method is performed.
        /// </summary>
        public event EventHandler CurrentStateUpdated;

        /// <summary>
        /// The fitting side this data manager instance is associated with.
        /// </summary>
        public Side Side => _instrument.Side;

        /// <summary>
        /// Returns the optimization type associated with the data.
        /// This association is set by calling CacheOriginalResponse or
        /// CacheOrResetToOriginalResponseWithPreservation.
        /// </summary>
        public AcousticModelOptimizationType AcousticModelUpdateType { get; set; }

        /// <summary>
        /// Gets the current state of the data: no data, updated original cached, updated
        /// original with measured, or updated original with matched measured.
        /// </summary>
        public AcousticModelUpdateDataState CurrentState
        {
            // The state depends only on which responses are null, checked from the earliest step
            // to the latest, so a later response without the earlier ones is never reported.
            get
            {
                // No properties are cached
                if (OriginalAverageResponse == null)
                {
                    return AcousticModelUpdateDataState.None;
                }
                // Original Response property is cached, but no updates have been made
                else if (PreAdjustmentAverageResponse == null)
                {
                    return AcousticModelUpdateDataState.OriginalCached;
                }
                // Original Response property is cached, measurements have been taken, but no match has been made
                else if (PostAdjustmentAverageResponse == null)
                {
                    // A measurement was taken; HasUpdate decides whether it changed the model.
                    if (HasUpdate == false)
                    {
                        return AcousticModelUpdateDataState.MeasuredWithNoUpdate;
                    }
                    else
                    {
                        return AcousticModelUpdateDataState.Measured;
                    }
                }
                // All properties are cached
                else
                {
                    return AcousticModelUpdateDataState.MeasuredAndMatched;
                }
            }
        }

        /// <summary>
        /// A property that represents whether or not the user has made any updates as a
        /// result of measured response data.
        /// </summary>
        public bool HasUpdate { get; private set; }

        /// <summary>
        /// Property for the original average response prior to updating the
        /// virtual hearing aids.
        /// </summary>
        public Spectrum OriginalAverageResponse { get; private set; }

        /// <summary>
        /// Property for the average response after the second update step. This is the
        /// average response after any HOA3 matching that was needed.  For the
        /// "Lifestyle And Real Ear Data", "Conventional Real Ear Data", and "Very Low Levels
        /// Otolog Data Behind the Ear" options, this is the average response
        /// after the optimization to match the real ear measurements with the
        /// CIE artificial ear.
        /// </summary>
        public Spectrum PostAdjustmentAverageResponse { get; private set; }

        /// <summary>
        /// Property for the average response after the first update step.
        /// For the "Lifestyle And Real Ear Data", "Conventional Real Ear Data",
        /// and "Very Low Levels Otolog Data Behind the Ear" options, this is the
        /// average response after the real ear measurement.
        /// </summary>
        public Spectrum PreAdjustmentAverageResponse { get; private set; }

        /// <summary>
        /// Gets if the data in this data manager instance is from a retrieved session or not.
        /// </summary>
        public bool IsDataFromRetrievedSession { get; private set; }

        /// <summary>
        /// Caches external response properties in this data manager without performing a measurement update.
        /// This is useful for data retrieved from an external session, which should already have an update.
        /// </summary>
        /// <param name="originalAverageResponse">The average average response for the calculated, unmodified aid.</param>
        /// <param name="preAdjustmentResponse">The average average response for the aid prior to adjustment of the measured data.</param>
        /// <param name="postAdjustmentResponse">The average average response for the aid after all updating of the measured data.</param>
        /// <param name="hasUpdate">If <c>true</c> then updating was performed on the aid.</param>
        /// <param name="isRetrievedSession"> If <c>true</c> then the data is from a retrieved session.</param>
        public void LoadPreviousState(Spectrum originalAverageResponse,
            Spectrum preAdjustmentResponse,
            Spectrum postAdjustmentResponse,
            bool hasUpdate,
            bool isRetrievedSession)
        {
            // Loaded as given with no ordering checks, so a post response without a pre response
            // reads as OriginalCached.
            OriginalAverageResponse = originalAverageResponse;
            PreAdjustmentAverageResponse = preAdjustmentResponse;
            PostAdjustmentAverageResponse = postAdjustmentResponse;
            HasUpdate = hasUpdate;
            IsDataFromRetrievedSession = isRetrievedSession;

            CurrentStateUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Resets this data manager instance to its "no data" state. The current state will change to
        /// <see cref="AcousticModelUpdateDataState.None"/>.
        /// </summary>
        public void Reset()
        {
            OriginalAverageResponse = null;
            PreAdjustmentAverageResponse = null;
            PostAdjustmentAverageResponse = null;
            HasUpdate = false;
            IsDataFromRetrievedSession = false;
            CurrentStateUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Caches the given optimization type and the original average average response that has not had
        /// its model data updated yet. Clears any other values stored in this class.
        /// </summary>
        /// <param name="updateType">The update type that may be used in updates.</param>
        public void CacheOriginalResponse(AcousticModelOptimizationType updateType)
        {
            // Set the optimization type
            AcousticModelUpdateType = updateType;

            // Get the average response
            OriginalAverageResponse = GetAverageResponseSpectrum(_instrument);

            // Clear all other values
            PreAdjustmentAverageResponse = null;
            // Later steps are cleared because they were computed against the previous original
            // response and no longer match it.
            PostAdjustmentAverageResponse = null;
            HasUpdate = false;
            IsDataFromRetrievedSession = false;

            CurrentStateUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clears all caches without clearing the original response.
        /// Performing that function may result in discrepancies between
        /// original and post-updated averages. State will be returned to
        /// AcousticModelUpdateDataState.OriginalCached.
        /// <exception cref="System.InvalidOperationException"> Thrown if the original response has not been cached.</exception>
        /// </summary>
        public void ResetToOriginalResponse()
        {
            if (OriginalAverageResponse == null)
            {
                throw new InvalidOperationException("Cannot reset to original response if there is no original response");
            }
            PreAdjustmentAverageResponse = null;
            PostAdjustmentAverageResponse = null;
            HasUpdate = false;
            IsDataFromRetrievedSession = false;
            CurrentStateUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// If the update type parameter matches the update type currently saved and has an
        /// original response cached, this method will simply clear all non-Original caches.
        /// Otherwise, it will use CacheOriginalResponse for a fresh start on caching.
        /// </summary>
        /// <param name="updateType">The update type that may be used in updates.</param>
        public void CacheOrResetToOriginalResponseWithPreservation(AcousticModelOptimizationType updateType)
        {
            // The original response is kept only for the same optimization type; a new type needs
            // a fresh original taken from the current aid.
            if ((OriginalAverageResponse == null) || (AcousticModelUpdateType != updateType))
            {
                CacheOriginalResponse(updateType);
            }
            else
            {
                ResetToOriginalResponse();
            }
        }

        /// <summary>
        /// Uses the current average response for pre-adjustment and frequency-dependent-gain-match data.
        /// <exception cref="System.InvalidOperationException">
        /// Thrown if the original response has not been cached.
        /// </exception>
        /// </summary>
        /// <param name="hasUpdate">A value indicating whether or not updates were used.</param>
        public void CachePreAdjustmentResponse(bool hasUpdate)
        {
            if (OriginalAverageResponse == null)
            {
                // The order is original, then pre, then post; each cache step requires the step
                // before it.
                throw new InvalidOperationException("Cannot set a pre-adjustment response if  the original response was not cached yet.");
            }

            PreAdjustmentAverageResponse = GetAverageResponseSpectrum(_instrument);

            // Wipe out the post-adjustment response since it is no longer valid
            PostAdjustmentAverageResponse = null;
            // HasUpdate is set only here, by Reset and by LoadPreviousState;
            // CachePostAdjustmentResponse keeps the value set here.
            HasUpdate = hasUpdate;
            IsDataFromRetrievedSession = false;
            CurrentStateUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Uses the current average response for post-adjustment with the second IOG (HOA3) update data.
        /// <exception cref="System.InvalidOperationException">
        /// Thrown if the pre-adjustment response has not been cached.
        /// </exception>
        /// </summary>
        public void CachePostAdjustmentResponse()
        {
            if (PreAdjustmentAverageResponse == null)
            {
                throw new InvalidOperationException("Cannot set a post-adjustment response if the pre-adjustment response was not cached yet.");
            }
            // Pre-adjustment and HasUpdate are kept, so the state becomes MeasuredAndMatched.
            PostAdjustmentAverageResponse = GetAverageResponseSpectrum(_instrument);
            IsDataFromRetrievedSession = false;
            CurrentStateUpdated?.Invoke(this, EventArgs.Empty);
        }

        private static Spectrum GetAverageResponseSpectrum(IFittingInstrument instrument)
        {
            // Only the single average input level is modeled, and the result is indexed by that
            // same level, so it must be one of the requested keys.
            int averageInputLevel = instrument.ModelAndTargetParameters.AverageInputLevel;
            // The current preset decides the model input source, so caching after a preset change
            // gives a response for another input source.
            var ieType = instrument.CurrentPresetIndex.ToMecoModelInputSource();
            var acousticFittingInformation = instrument.VirtualHearingAid.GetComponent<IModelingResponseService>()
                .GetModeledResponse(ieType, new[] { averageInputLevel }, CouplerMode.RealEar, LevelUnit.dBSPL, InputStimulusType.Speech);
            return acousticFittingInformation[averageInputLevel];
        }
    }
}

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    using System;
    using System.Collections.Generic;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.VirtualFitting.Features.Directionality;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
    using PRINOZO.VirtualFitting.Features.Meco;
    using PRINOZO.VirtualFitting.Features.VolumeControl;
    using CD = PRINOZO.Common.ComponentFramework;
    using CDA = PRINOZO.Common.ComponentFramework.Data;

    /// <summary>
    ///     A Virtual Fitting Services that analyze the overall maximum gain (provided by MECO and volume control) and informs
    ///     if the maximum gain has been reached.
    /// </summary>
    public class MaximumGainDetectionServicePreset : IMaximumGainDetectionServicePreset, CD.IDependencyResolutionListener
    {
        /// <summary>
        ///     The MECO feature of the device solution space.
        /// </summary>
        [CD.NeedsDependency]
        private readonly IMecoFeaturePreset _mecoFeaturePreset;

        /// <summary>
        ///     The volume control feature of the device solution space..
        /// </summary>
        [CD.NeedsDependency]
        private readonly IVolumeControlFeature _volumeControlFeature;

        /// <summary>
        ///     The reference test volume control feature of the device solution space.
        /// </summary>
        [CD.NeedsDependency(Required = false)]
        private readonly IReferenceTestVolumeControlFeature _referenceTestVolumeControlFeature;

        /// <summary>
        ///     The directionality feature of the device solution space..
        /// </summary>
        [CD.NeedsDependency(Required = false)]
        private readonly IDirectionalityFeaturePreset _directionalityFeaturePreset;

        /// <summary>
        ///     Indicate if the overall gain is at its maximum.
        /// </summary>
        private bool _isSetToMaximumGain;

        /// <summary>
        ///     The maximum enabled position of the volume control gain.
        /// </summary>
        private int _maxVolumeControlGainPosition;

        /// <summary>
        ///     Indicate if the gain associated with MECO feature is at its maximum.
        /// </summary>
        private bool _isMecoSetToMaximumGain;

        /// <summary>
        ///     Indicate if the gain associated with Volume control feature is at its maximum.
        /// </summary>
        private bool _isVolumeControlSetToMaximumGain;

        /// <summary>
        ///     Is this device configured with hardware such that it is never supposed to operate
        ///     in directional mode?
        /// </summary>
        private bool _isDirectionalityModeSetToOmni;

        /// <summary>
        ///     A constructor that takes in a 32 bit signed integer that is the presetIndex.
        /// </summary>
        /// <param name="presetIndex">the hardware specific preset index</param>
        public MaximumGainDetectionServicePreset(int presetIndex)
        {
            // Negative indices are rejected here, so PresetIndex is always zero or more.
            PresetIndex = presetIndex.ThrowIfNegative(nameof(presetIndex));
        }

        /// <summary>
        ///     Indicate if the overall gain is at its maximum.
        /// </summary>
        public bool IsSetToMaximumOmnidirectionalGain
        {
            get => _isSetToMaximumGain;

            private set
            {
                _isSetToMaximumGain = value;
                // The event fires on every assignment, even when the value does not change, so
                // subscribers may receive repeated notifications with the same value.
                IsSetToMaximumGainChanged?.Invoke(this, new SetToMaximumGainEventArgs { IsSetToMaximumGain = value });
            }
        }

        /// <summary>
        ///     The preset index of this configuration.
        /// </summary>
        public int PresetIndex { get; }

        /// <summary>
        ///     This event raised when there is some changes in the IsSetToMaximumGain value. This event would indicate
        ///     clients of this service if MECO gain, volume control gain and directionality feature are at the
        ///     comfortable position.
        /// </summary>
        public event EventHandler<SetToMaximumGainEventArgs> IsSetToMaximumGainChanged;

        /// <summary>
        ///     The method is called after all the dependencies are resolved. In this method we are subscribing to change in
        ///     position changed event of MECO, volume control and directionality (if available) feature to know if
        ///     all the features are at their maximum position.
        /// </summary>
        public void OnDependenciesResolved()
        {
            // The maximum volume control position is read only once, here. If the position map's
            // enabled positions change later, this value is not recomputed.
            _maxVolumeControlGainPosition = GetVolumeControlAdjustment().PositionMap.FindMaxEnabledPosition();
            // Without a directionality feature, omni is assumed to be permanently true, so only
            // MECO and volume control decide the result.
            if (_directionalityFeaturePreset != null)
            {
                _directionalityFeaturePreset.DirectionalityMode.PositionChanged +=
                    OnDirectionalityModePositionChanged;
            }
            else
            {
                // Treat the directionality mode as if maximum gain mode is valid.
                // Based on hardware debugging (HATSTUDIO-5160), we expect the front microphone to be muted
                // but retain proper gain.
                _isDirectionalityModeSetToOmni = true;
            }

            // The same adjustment chosen here is the one whose maximum was read above. The
            // reference test gain takes priority when that feature is present.
            GetVolumeControlAdjustment().PositionChanged += OnVolumeControlGainPositionChanged;

            // Combine MECO lengths into a single structure to process them at once.
            var mecoAdjustments = new List<IReadOnlyList<IAdjustment<int>>>
            {
                _mecoFeaturePreset.UnconstrainedGainSoft,
                _mecoFeaturePreset.UnconstrainedGainLoud,
                _mecoFeaturePreset.MaxOutput
            };

            foreach (var adjustmentCollection in mecoAdjustments)
            {
                foreach (var mecoAdjustment in adjustmentCollection)
                {
                    // The maximum position is computed for each event and passed along, but the
                    // handler re-reads every adjustment's own maximum instead.
                    mecoAdjustment.PositionChanged += (sender, args) => OnMecoPositionChanged(sender, args, mecoAdjustment.PositionMap.FindMaxEnabledPosition());
                }
            }
        }

        /// <summary>
        ///     A private method to return the volume control feature of the device solution space.
        /// </summary>
        /// <returns> The volume control or reference test volume control feature of the device solution space.</returns>
        private IAdjustment<int> GetVolumeControlAdjustment()
        {
            // The reference test volume control is optional, so the regular volume control gain is
            // the fallback.
            return (_referenceTestVolumeControlFeature?.ReferenceTestGain) ?? _volumeControlFeature.Gain;
        }

        /// <summary> A private method that checks if all the features are set to maximum comfortable position.</summary>
        private void CheckIfAllGainsAreMaxAndDirectionIsOmni()
        {
            // The flags all start false and are set only from change events, so true is never
            // reported until every adjustment has raised a position change.
            if (_isMecoSetToMaximumGain && _isVolumeControlSetToMaximumGain && _isDirectionalityModeSetToOmni)
            {
                // Only true is assigned here. Clearing to false happens solely in the handlers,
                // when one condition stops holding.
                IsSetToMaximumOmnidirectionalGain = true;
            }
        }

        /// <summary>
        ///     A private method that are called when the directionality mode position is changed. if the directionality feature
        ///     is set to omni then set the _isDirectionalityModeSetToOmni variable to true enabling to see if all gain changes
        ///     are maximum.
        /// </summary>
        /// <param name="sender">Object of PositionChanged event that is raised.</param>
        /// <param name="positionChangedEventArgs">
        ///     The arguments shipped with the event that are raised when the directionality
        ///     node changes position.
        /// </param>
        private void OnDirectionalityModePositionChanged(object sender, PositionChangedEventArgs<DirectionalityMode> positionChangedEventArgs)
        {
            if (positionChangedEventArgs.NewPosition == DirectionalityMode.Omni)
            {
                _isDirectionalityModeSetToOmni = true;
                CheckIfAllGainsAreMaxAndDirectionIsOmni();
            }
            else
            {
                _isDirectionalityModeSetToOmni = false;
                // Leaving omni clears the overall flag immediately, without checking the other
                // gains.
                IsSetToMaximumOmnidirectionalGain = false;
            }
        }   // private void OnDirectionalityModePositionChanged()

        /// <summary>
        ///     This function is called when the volume control gain position is changed. The function checks if the position is
        ///     equal to maxVolumeControlGainPosition to determine if whether the volume gain is set to its max. If so then it
        ///     updates the boolean isVolumeControlSetToMaximumGain. And it checks if all the gains are maximum or not and
        ///     updates the IsSetToMaximumComfortable position notifying the client of the service that there has been a change
        ///     in the overall gain.
        /// </summary>
        /// <param name="sender">Object of PositionChanged event that is raised.</param>
        /// <param name="positionChangedEventArgs">  The argument provided by the <see cref="IAdjustment{T}.PositionChanged"/> event.</param>
        private void OnVolumeControlGainPositionChanged(object sender, PositionChangedEventArgs<int> positionChangedEventArgs)
        {
            // Only the exact maximum enabled position counts. Any other position, higher or lower,
            // clears the flag.
            if (positionChangedEventArgs.NewPosition == _maxVolumeControlGainPosition)
            {
                _isVolumeControlSetToMaximumGain = true;
                CheckIfAllGainsAreMaxAndDirectionIsOmni();
            }
            else
            {
                _isVolumeControlSetToMaximumGain = false;
                IsSetToMaximumOmnidirectionalGain = false;
            }
        }

        /// <summary>
        ///     This function is called when the MECO gain position is changed. In its current implementation once the person
        ///     adjust the volume gain the person is not allowed to make any more changes using the trimmer. The function checks
        ///     if all the UnconstrainedGainSoft, UnconstrainedGainLoud and MaxOutput position is equal to its maximum position to
        ///     determine whether the MECO gain is maximum or not. If so then it updates the boolean isMecoSetToMaximumGain. And
        ///     it checks if all the gains are maximum or not and updates the IsSetToMaximumComfortable position notifying the
        ///     client of the service that there has been a change in the overall gain.
        /// </summary>
        /// <param name="sender">Object of PositionChanged event that is raised.</param>
        /// <param name="positionChangedEventArgs">  The argument provided by the <see cref="IAdjustment{T}.PositionChanged"/> event.</param>
        /// <param name="maxEnabledPositionInThisAdjustment">The max position of the Position map in an adjustment.</param>
        private void OnMecoPositionChanged(object sender, PositionChangedEventArgs<int> positionChangedEventArgs, int maxEnabledPositionInThisAdjustment)
        {
            // All MECO adjustments are rechecked on each change, not only the one that moved,
            // because every soft, loud and max output adjustment must be at its maximum.
            foreach (var mecoAdjustment in _mecoFeaturePreset.UnconstrainedGainSoft)
            {
                if (mecoAdjustment.Position != mecoAdjustment.PositionMap.FindMaxEnabledPosition())
                {
                    _isMecoSetToMaximumGain = false;
                    IsSetToMaximumOmnidirectionalGain = false;
                    return;
                }
            }

            foreach (var mecoAdjustment in _mecoFeaturePreset.UnconstrainedGainLoud)
            {
                if (mecoAdjustment.Position != mecoAdjustment.PositionMap.FindMaxEnabledPosition())
                {
                    _isMecoSetToMaximumGain = false;
                    IsSetToMaximumOmnidirectionalGain = false;
                    return;
                }
            }

            foreach (var mecoAdjustment in _mecoFeaturePreset.MaxOutput)
            {
                if (mecoAdjustment.Position != mecoAdjustment.PositionMap.FindMaxEnabledPosition())
                {
                    _isMecoSetToMaximumGain = false;
                    IsSetToMaximumOmnidirectionalGain = false;
                    return;
                }
            }

            // This is reached only if no adjustment failed the checks, which is also the case when
            // all three collections are empty.
            _isMecoSetToMaximumGain = true;
            CheckIfAllGainsAreMaxAndDirectionIsOmni();
        }   // private void OnMecoPositionChanged()
    }   // public class MaximumGainDetectionServicePreset : IMaximumGainDetectionServicePreset
}

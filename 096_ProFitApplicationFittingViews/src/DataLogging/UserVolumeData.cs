using System.Collections.Generic;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using PRINOZO.Fitting.Services.DataLog;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.VolumeControl;

namespace ProFit.Application.FittingViews.DataLogging
{
    /// <summary>
    /// Contains all of the inforamtion required to display the User Volume Control measurement for data logging on the
    /// Metrics tab of the CVU.
    /// </summary>
    public class UserVolumeData : ProgressBarViewModel<IEnumerable<KeyValuePair<int, IPositionItem>>, KeyValuePair<int, IPositionItem>>
    {
        #region Protected fields
        /// <summary>
        /// This is the steps index. It is set when refreshing the additional data and is used when calculating
        /// the average volume step.
        /// </summary>
        protected int averageVolumeStep;
        /// <summary>
        /// This is a reference to the hearing aids Volume Control Feature.
        /// </summary>
        protected IVolumeControlFeature _volumeControlFeature;
        #endregion

        #region Constructors

        public UserVolumeData(IFittingInstrument fittingInstrument) : base(fittingInstrument)
        {
        }

        #endregion

        /// <summary>
        /// Resolved lazily and cached on first use. While the instrument or its virtual hearing aid
        /// is null nothing is cached, so the lookup is retried on each access.
        /// </summary>
        private IVolumeControlFeature VolumeControlFeature => _volumeControlFeature ?? (_volumeControlFeature = FittingInstrument?.VirtualHearingAid?.GetComponent<IVolumeControlFeature>());

        /// <summary>
        /// This is the number of positions that will exist between each index
        /// in the <see cref="ProgressBarViewModel{TMeasurementDataType,TSelectionRangeType}.SelectionRange"/>.
        /// </summary>
        protected override int StepSize => VolumeControlFeature?.StepSize?.Position ?? 1;

        /// <summary>
        /// This is the maximum value of the selection range. When this is an analog gain the maximum selection range will be the programmed setting
        /// because all settings upward from the programmed are considered clipped.
        /// </summary>
        public override int SelectionRangeMaximum => ProgrammedSetting +
                                                     (VolumeControlFeature?.NumberOfUsableStepsUpward ?? 0);

        /// <summary>
        /// This is the minimum value of the selection range.
        /// </summary>
        public override int SelectionRangeMinimum => System.Math.Max(0, this.ProgrammedSetting - (VolumeControlFeature?.NumberOfUsableStepsDownward ?? 0));

        #region Protected Methods

        /// <summary>
        /// This returns the Volume Controls gain adjustment's position map to be used as the reserve steps for this
        /// measurement data object.
        /// </summary>

        protected override IEnumerable<KeyValuePair<int, IPositionItem>> GetReserveSteps() =>
            VolumeControlFeature?.ReserveGain.PositionMap.ToOrderedEnumerable().Where(
                positionToItemMapping => positionToItemMapping.Value.Enabled);

        /// <summary>
        /// This returns the Volume Controls attenuation limit adjustment's position map to be used as the attenuation
        /// steps for this measurement data object.
        /// </summary>
        protected override IEnumerable<KeyValuePair<int, IPositionItem>> GetAttenuationSteps()
        {
            // With no volume control feature there are no attenuation steps, so an empty sequence
            // is returned rather than null.
            if (VolumeControlFeature == null)
            {
                return Enumerable.Empty<KeyValuePair<int, IPositionItem>>();
            }

            // A fixed volume control range is built here instead of being read from the
            // attenuation limit adjustment.
            if (VolumeControlFeature.HasFixedVolumeControlRange)
            {
                // Integer division: with a step size of 4 this gives 5 steps, and with a step size
                // of 3 it gives 6 (18 of 20 covered). A step size above 20 gives zero steps and an
                // empty map.
                int numberOfSteps    = 20 / StepSize;
                var fixedAttenuation = new Dictionary<int, IPositionItem>();
                for (int i = 1; i <= numberOfSteps; i++)
                {
                    // Positions run downward from zero: with a step size of 4 they are -4, -8,
                    // -12, -16 and -20, keyed 0 to 4.
                    int position = 0 - (i * StepSize);
                    fixedAttenuation.Add(i - 1, new PositionItem(new object[] { position }, null, true));
                }
                return fixedAttenuation;
            }
            else
            {
                // The result can be null when the attenuation limit is absent, unlike the empty
                // sequence returned above.
                IAdjustment<int> attenuationLimit = VolumeControlFeature.AttenuationLimit;
                return attenuationLimit?.PositionMap.ToOrderedEnumerable().Where(
                    positionToItemMapping => positionToItemMapping.Value.Enabled);
            }
        }

        /// <summary>
        /// This methods gets the current Volume Controls gain adjustment value as the programmed setting and
        /// refreshes the average volume data.
        /// </summary>
        /// <param name="dataLogPreset"></param>
        /// <param name="reserveSteps"></param>
        /// <param name="attenuationSteps"></param>
        protected override void RefreshAdditionalData(IDataLogServicePreset dataLogPreset, IEnumerable<KeyValuePair<int, IPositionItem>> reserveSteps, IEnumerable<KeyValuePair<int, IPositionItem>> attenuationSteps)
        {
            // This is set back to true first, because the invalid branch below only ever clears
            // it.
            this.IsTooltipApplicable = true; // resetting this to true in case it was set to false in a previous call.
            // This is half the step size, never below 1. With a step size of 5, integer division
            // gives 2.
            int iStepVol = System.Math.Max(StepSize / 2, 1);

            // The preset is dereferenced here, before its validity check, so it must not be null.
            IAdjustment<int> gain = this.VolumeControlFeature?.Gain;
            int indexOfAverageVolumeSetting = gain == null ? 0 : GetAverageVolumeControlPositionIndex(gain, dataLogPreset.AverageVolumeControlPosition);
            // Counts steps down from the top of the gain map. With 32 positions, a match at index
            // 21 and iStepVol 2, this gives (31-21)/2 = 5. Without a gain this is zero.
            int averageVolumeStepsFromMax = gain == null ? 0 : (gain.PositionMap.Count - 1 - indexOfAverageVolumeSetting) / iStepVol;

            if (!dataLogPreset.IsVolumeControlPositionValid)
            {
                this.IsTooltipApplicable = false;
                this.averageVolumeStep = -1;
            }

            else if (dataLogPreset.AverageVolumeControlPosition > -1)
            {
                // This maps the logged position onto the selection range counted from its top.
                // With a maximum of 10 and 5 steps from max, the average step is 5.
                this.averageVolumeStep = SelectionRangeMaximum - averageVolumeStepsFromMax;
            }
            else 
            {
                // A negative logged position, meaning no data, is passed through unchanged as the
                // average step.
                this.averageVolumeStep = dataLogPreset.AverageVolumeControlPosition;
            }
            // This runs after the average is set, so bindings see the control type for this
            // refresh.
            RefreshCurrentVolumeControlType();
        }

        /// <summary>
        /// When the gain adjustment (which yields a snapshot of a position map) is compared to the average setting that has the same value
        /// there are times when it is not the same index. This method loops through the position map looking the precision position that 
        /// the average volume set is currently set to and then notes its zero based index in the position map.
        /// </summary>
        private int GetAverageVolumeControlPositionIndex(IAdjustment<int> gain, int averageVolumeControlPosition)
        {
            // If no position matches, index 0 is returned. That looks like the quietest setting
            // rather than "not found".
            int indexOfAverageVolumeSetting = 0;
            for (int iIndex = 0; iIndex < gain.PositionMap.Count; iIndex++)
            {
                // The loop does not stop at a match, so if positions repeat, the last matching
                // index wins.
                if (averageVolumeControlPosition == gain.PositionMap.OrderedPositions[iIndex])
                {
                    indexOfAverageVolumeSetting = iIndex;
                }
            }

            return indexOfAverageVolumeSetting;
        }

        /// <summary>
        /// This method can be overridden by derived implementations of this class in the case of the two user controls possibilities
        /// in fusion as well as the analogue case being inside EA.  Works closely with the ProgrammedSetting and GetProgrammedSettingFromReserveGainSteps in order
        /// to determine where on earth something exists and what it is to be set to.
        /// </summary>
        protected virtual void RefreshCurrentVolumeControlType()
        {
            // A null feature also falls into this branch and gives None.
            if (this.VolumeControlFeature is not { CanAnythingControlVolume: true })
            {
                this.CurrentVolumeControlType = DataLogVolumeControlType.None;
            }
            else
            {
                // This implementation never chooses Analog, so the Analog branches below run only
                // if a derived class or outside code sets that type.
                this.CurrentVolumeControlType = DataLogVolumeControlType.Digital;
            }
        }

        /// <summary>
        /// This class has a default implementation, taken from the original version but it is up to derived
        /// classes what to do with this particular method in practice, particularly for setting the initial
        /// position of the volume control.
        /// </summary>
        /// <param name="reserveSteps"></param>
        protected override int GetProgrammedSettingFromReserveGainSteps(IEnumerable<KeyValuePair<int, IPositionItem>> reserveSteps)
        {
            // The type is refreshed first so that the Analog check below is current.
            RefreshCurrentVolumeControlType();
            if (this.CurrentVolumeControlType != DataLogVolumeControlType.Analog)
            {
                return base.GetProgrammedSettingFromReserveGainSteps(reserveSteps);
            }

            // For an analog control, the programmed setting is the distance from the top of the
            // gain map down to the current gain position.
            return this.VolumeControlFeature?.Gain is { } gain
                ? this.GetMaximumSettingFromReserveGainSteps(reserveSteps) - gain.Position
                : default;
        }

        /// <summary>
        /// This class has a default implementation, taken from the original version but it is up to derived
        /// classes what to do with this particular method in practice, particularly for setting the initial
        /// position of the volume control.
        /// </summary>
        /// <param name="reserveSteps"></param>
        protected override int GetMaximumSettingFromReserveGainSteps(IEnumerable<KeyValuePair<int, IPositionItem>> reserveSteps)
        {
            RefreshCurrentVolumeControlType();
            if (this.CurrentVolumeControlType != DataLogVolumeControlType.Analog)
            {
                return base.GetMaximumSettingFromReserveGainSteps(reserveSteps);
            }

            // For an analog control, the maximum is the last ordered gain position.
            return this.VolumeControlFeature?.Gain is { } gain
                ? gain.PositionMap.OrderedPositions.Last()
                : default;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// This is the step of the average volume control. If there is no available volume data then
        /// this will be -1.
        /// </summary>
        public override int AverageStep => this.averageVolumeStep;

        /// <summary>
        /// Taper value translated from the gain position map of the VC on the VH used for graphing analog style taper in the Picker
        /// </summary>
        public int GetTaperValueFromPosition(int position)
        {
            // This throws if the volume control feature is null. An out-of-range position or a
            // missing gain gives 0.
            IAdjustment<int> gain = this.VolumeControlFeature.Gain;

            return gain != null && position > -1 && position < gain.PositionMap.Count ? System.Convert.ToInt32(gain.PositionMap.OrderedPositions[position]) : 0;
        }

        private DataLogVolumeControlType _currentVolumeControlType;

        public DataLogVolumeControlType CurrentVolumeControlType
        {
            get => this._currentVolumeControlType;
            set => this.SetProperty(ref this._currentVolumeControlType, value);
        }
        #endregion
    }

    /// <summary>
    /// This is a fixed, read-only choice: the setters discard their values and selection always
    /// reads false.
    /// </summary>
    public class FakeAttenuationAdjustmentChoice : Controls.General.WPF.IOptionAdjustmentChoice, Controls.General.WPF.NGIOptionAdjustmentChoice<int>
    {
        private readonly int    _index;
        private readonly double _taper;
        private          int    _position;

        public FakeAttenuationAdjustmentChoice(int index, double taper, int position)
        {
            _index    = index;
            _taper    = taper;
            _position = position;
        }

        #region Properties

        #region INGIAdjustmentChoice

        public int Position => this._position;

        public string Name => string.Empty;

        public string GroupName => string.Empty;

        public object ID => null;

        public int Index => this._index;

        public bool IsEnabled => true;
        #endregion

        #region IOptionAdjustmentChoice

        public double Taper => this._taper;

        public bool IsSelected
        {
            get => false;
            set => _ = value;
        }

        public bool IsSelectionPreviewed
        {
            get => false;
            set => _ = value;
        }

        public string ToolTip => string.Empty;

        public bool ShowExternalDescription
        {
            get => false;
            set => _ = value;
        }

        public Framework.Components.FittingSide Side
        {
            get => Framework.Components.FittingSide.Binaural;
            set => _ = value;
        }

        public Framework.Components.FittingSide SelectedSide
        {
            get => Framework.Components.FittingSide.Binaural;
            set => _ = value;
        }

        public Framework.Components.FittingSide SidePreviewed
        {
            get => Framework.Components.FittingSide.Binaural;
            set => _ = value;
        }

        public Controls.General.WPF.IOptionAdjustmentViewModel ChildAdjustment => null;

        #endregion
        #endregion

        public void UnWireHandlers()
        {

        }
    }

}

using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Fitting.Services.DataLog;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.DataLogging
{
    /// <summary>
    /// Links one listening environment to the hearing-aid adjustments that control it, so its name
    /// and current setting can be shown for a preset.
    /// </summary>
    public class FeatureEnvironmentMapping<T> : IFeatureEnvironmentMapping
    {

        private readonly IList<Func<IVirtualHearingAid, int, IAdjustment<T>>> _adjustmentAccessors;

        private readonly DataLoggingEnvironmentType _environmentType;

        private readonly ProFitStringKeys? _stringKey;

        /// <summary>
        /// Initializes a new instance of the FeatureEnvironmentMapping class with the specified parameters. The instance created is pre-setting agnostic.
        /// </summary>
        /// <param name="perPresetAdjustmentAccessors">A list containing a function that takes a IVirtualHearingAid and a preset index and returns the corresponding IAdjustment.</param>
        /// <param name="environmentType">The Data Logging Environment Type that this feature corresponds to.</param>
        /// <param name="stringKey">The string key in reference to the Data Logging Environment Type.</param>
        public FeatureEnvironmentMapping(IList<Func<IVirtualHearingAid, int, IAdjustment<T>>> perPresetAdjustmentAccessors,
                                         DataLoggingEnvironmentType environmentType,
                                         ProFitStringKeys stringKey)
        {
            // The list is copied so later changes to the caller's list do not affect this mapping.
            // A null list stays null and marks a mapping with no adjustments, which IsSupported
            // treats as always supported.
            this._adjustmentAccessors = perPresetAdjustmentAccessors?.ToList();
            this._environmentType = environmentType;
            this._stringKey = stringKey;
        }

        /// <summary>
        /// Returns if this mapping is supported on the current virtual hearing aid for the current preset index.
        /// </summary>
        /// 
        /// <returns>
        /// True if the IVirtualHearingAid at 'currentPresetIndex' has an adjustmened mapped to this mapping; false otherwise.
        /// </returns>
        public bool IsSupported(IFittingInstrument fittingInstrument, int currentPresetIndex)
        {
            //Null if it's a previous or next environment 
            return _adjustmentAccessors == null || FindAdjustment(fittingInstrument, currentPresetIndex) != null;
        }

        /// <summary>
        /// Returns if the adjustment is supported on the current virtual hearing aid for the current preset index.
        /// </summary>
        /// 
        /// <param name="perPresetAdjustmentAccessor">
        /// A function that takes an IVirtualHearingAid and a preset index and returns the corresponding IAdjustment.
        /// </param>
        /// <param name="fittingInstrument">Fitting instrument to get preset index from.</param>
        /// <param name="currentMemoryIndex">Index of preset from hearing aid.</param>
        /// <returns>
        /// True if the IVirtualHearingAid at 'currentPresetIndex' has the mapped adjustment; false otherwise.
        /// </returns>
        public static bool IsSupported(IFittingInstrument fittingInstrument, int currentMemoryIndex, Func<IVirtualHearingAid, int, IAdjustment<T>> perPresetAdjustmentAccessor)
        {
            // True only if the accessor returns an adjustment for a preset that the hearing aid
            // lists among its fitting presets.
            return FindAdjustment(fittingInstrument, currentMemoryIndex, perPresetAdjustmentAccessor) != null;
        }


        /// <summary>
        /// Finds the IAdjustment corresponding with the current preset index.
        /// </summary>
        /// <param name="fittingInstrument">An instance of the IFittingInstrument.</param>
        /// <param name="currentPresetIndex">The preset index to find the IAdjustment for.</param>
        /// <returns>The IAdjustment corresponding with the given preset index.</returns>
        private IAdjustment<T> FindAdjustment(IFittingInstrument fittingInstrument, int currentPresetIndex)
        {
            if (_adjustmentAccessors == null)
            {
                return null;
            }
            // A missing hearing aid, or a preset index not among the fitting presets, gives null
            // rather than calling the accessors.
            IVirtualHearingAid hearingAid = fittingInstrument.VirtualHearingAid;
            var fittingPresets = hearingAid?.PresetConfiguration.FittingPresets;
            // The accessors are tried in list order, and the first one that returns an adjustment
            // wins.
            return hearingAid != null && fittingPresets.Contains(currentPresetIndex) ? _adjustmentAccessors
                                                                                       .Select(function => function(hearingAid, currentPresetIndex))
                                                                                       .FirstOrDefault(adjustment => adjustment != null) : null;
        }

        /// <summary>
        /// Finds the IAdjustment corresponding with the given preset index as per the perPresetAdjustmentAccessor.
        /// </summary>
        /// <param name="perPresetAdjustmentAccessor">
        /// A function that takes a virtual hearing aid and a preset index and returns the adjustment associated with that preset.
        /// </param>
        /// <param name="fittingInstrument">An instance of the IFittingInstrument.</param>
        /// <param name="currentPresetIndex">The preset index to find the IAdjustment for.</param>
        /// <returns>The IAdjustment corresponding with the given preset index.</returns>
        private static IAdjustment<T> FindAdjustment(IFittingInstrument fittingInstrument, int currentPresetIndex, Func<IVirtualHearingAid, int, IAdjustment<T>> perPresetAdjustmentAccessor)
        {
            IVirtualHearingAid hearingAid = fittingInstrument.VirtualHearingAid;
            var fittingPresets = hearingAid?.PresetConfiguration.FittingPresets;
            return hearingAid != null && fittingPresets.Contains(currentPresetIndex) ?
                   perPresetAdjustmentAccessor(hearingAid, currentPresetIndex) :
                   null;
        }

        /// <summary>
        /// Gets the name of the environment type associated to this mapping.
        /// </summary>
        /// <param name="fittingInstrument">An instance of the IFittingInstrument.</param>
        /// <returns>A string representation of the name for the environment type.</returns>
        public string GetName(IFittingInstrument fittingInstrument)
        {
            // Without a string key the name is empty, not null.
            string name = string.Empty;
            if (_stringKey.HasValue)
            {
                name = UITranslator.GetString(_stringKey.Value);
            }

            return name;
        }

        /// <summary>
        /// Gets the DataLoggingEnvironmentType to use for this mapping for the given fitting instrument.
        /// </summary>
        /// <param name="fittingInstrument">An instance of the IFittingInstrument.</param>
        /// <returns>The DataLoggingEnvironmentType to use for this mapping for the given fitting instrument.</returns>
        public DataLoggingEnvironmentType GetEnvironmentTypeToUse(IFittingInstrument fittingInstrument)
        {
            return _environmentType;
        }

        /// <summary>
        /// Gets the current setting of the current environment.
        /// The hearing aid's current state of this environment.
        /// Possible values are Off, Soft, Medium, Strong, etc.
        /// </summary>
        /// <param name="fittingInstrument">An instance of the IFittingInstrument.</param>
        /// <param name="currentPresetIndex">The preset index to find the IAdjustment for.</param>
        /// <returns>A string representation of the current setting for the environment type.</returns>
        public string GetCurrentSetting(IFittingInstrument fittingInstrument, int currentPresetIndex)
        {
            IAdjustment<T> adjustment = FindAdjustment(fittingInstrument, currentPresetIndex);

            // Null when the environment has no adjustment for this preset.
            return adjustment?.GetCatLabelForCurrentPosition();
        }
    }
}

/*
 * Builds a per-side settings picker for simulated feedback cancellation and writes each user
 * choice straight into a shared SimulatedMonauralFbcSettingsProvider. The static dispatcher reads
 * the instrument's measured real ear data feature and picks a builder by its acoustic model
 * optimization type. The builders offer no vent options, vent options from the enum set that
 * matches the device's vent dictionary source, or numbered rows from a modeling data table. Each
 * builder sets the provider's RecommendingForAmo2 flag before construction. The constructor then
 * preselects a gain margin and the first vent option, and the property setters push later changes
 * to the provider.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.Services.VentRecommendation;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Services.TalnomexBasedAcousticModeling;
using PRINOZO.VirtualFitting.Services.TalnomexBasedAcousticModeling.Implementation;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;

namespace ProFit.Application.FittingViews.FeedbackCanceller
{
    public class SimulatedMonauralFbcSettingsViewModel : PropertyChangedViewModel
    {
        /// <summary>
        /// Receives every selection change made through this view model's setters.
        /// </summary>
        private readonly SimulatedMonauralFbcSettingsProvider _settingsProvider;
        private BoundItemString<SimulatedTalnomexResultType> _selectedResultType;

        private BoundItemString<int> _selectedVentRecommendation;

        private SimulatedMonauralFbcSettingsViewModel(Side side, SimulatedMonauralFbcSettingsProvider settingsProvider, IEnumerable<BoundItemString<int>> ventRecommendationOptions)
        {
            Side = side;
            _settingsProvider = settingsProvider.ThrowIfNull(nameof(settingsProvider));
            GainMarginOptions = EnumerateOptions<SimulatedTalnomexResultType>(GainMarginString);
            // The default gain margin is the LikelyStable entry, shown as "Healthy Gain Margin";
            // First always finds it because the options are built from every value of the enum.
            SelectedGainMargin = GainMarginOptions.First(gmo => gmo.Item == SimulatedTalnomexResultType.LikelyStable);

            VentRecommendationOptions = ventRecommendationOptions.ThrowIfNull(nameof(ventRecommendationOptions));
            // Assigning through the property rather than the field pushes the initial choice to
            // the provider. For the vent-vector and modeling-row builders this is the "No Change"
            // item with value -1 inserted at index 0. For the default picker the empty list yields
            // null.
            SelectedVentRecommendation = VentRecommendationOptions.FirstOrDefault();
        }

        /// <summary>
        /// A null instrument, a missing virtual hearing aid or a missing measured real ear data
        /// feature all fall back to the default picker through null-conditional access, and an
        /// unknown optimization type throws.
        /// </summary>
        public static SimulatedMonauralFbcSettingsViewModel CreatePickerForInstrument(Side side, SimulatedMonauralFbcSettingsProvider settingsProvider, IFittingInstrument instrument)
        {
            // Just in case we ever need it
            IFeedbackCancellationFeature fbcFeature = instrument?.VirtualHearingAid?.GetComponent<IFeedbackCancellationFeature>();

            var measuredRealEarDataFeature = instrument?.VirtualHearingAid?.GetComponent<IMeasuredRealEarDataFeature>();
            if (measuredRealEarDataFeature == null)
            {
                return CreateDefaultPicker(side, settingsProvider);
            }

            AcousticModelOptimizationType amoType = measuredRealEarDataFeature.SupportedAcousticModelOptimizationType;

            switch (amoType)
            {
                case AcousticModelOptimizationType.None:
                    return CreateDefaultPicker(side, settingsProvider);
                case AcousticModelOptimizationType.AcousticModelOptimizationV1:
                    return CreatePickerForAmo1(side, settingsProvider, instrument);
                case AcousticModelOptimizationType.AcousticModelOptimizationV2:
                    return CreatePickerForAmo2(side, settingsProvider, instrument);
                // LinearAdjusted gets no vent choices, the same as None.
                case AcousticModelOptimizationType.LinearAdjusted:
                    return CreateDefaultPicker(side, settingsProvider);
                default:
                    throw new ArgumentOutOfRangeException(nameof(amoType));
            }
        }

        /// <summary>
        /// Clears RecommendingForAmo2 and passes no vent options, so
        /// DisplayVentRecommendationOptions is false.
        /// </summary>
        public static SimulatedMonauralFbcSettingsViewModel CreateDefaultPicker(Side side, SimulatedMonauralFbcSettingsProvider settingsProvider)
        {
            settingsProvider.RecommendingForAmo2 = false;

            return new SimulatedMonauralFbcSettingsViewModel(
                side, 
                settingsProvider,
                Enumerable.Empty<BoundItemString<int>>());
        }

        /// <summary>
        /// Unlike the dispatcher, this builder dereferences the instrument and its virtual hearing
        /// aid directly, so it needs a non-null instrument. The vent dictionary lookup from product
        /// type and shell code must also return a value, because .Value is read unconditionally.
        /// </summary>
        public static SimulatedMonauralFbcSettingsViewModel CreatePickerForAmo1(Side side, SimulatedMonauralFbcSettingsProvider settingsProvider, IFittingInstrument instrument)
        {
            var hacDefinition = instrument.VirtualHearingAid.HearingAidConfiguration.ProductType;
            var scDefinition = instrument.VirtualHearingAid.HearingAidConfiguration.ShellCode;
            var vhaType = SimulatedVentVectorHelpers.LookupVentDictionary(
                hacDefinition,
                scDefinition);
            // Option values are the vent enum's integer values, so the Item later sent to the
            // provider is a vent vector code for the matching device family.
            var ventBoundOptions = GetVentOptions(vhaType.Value);
            ventBoundOptions.Insert(0, new BoundItemString<int>(-1, "No Change"));

            settingsProvider.RecommendingForAmo2 = false;

            return new SimulatedMonauralFbcSettingsViewModel(
                side,
                settingsProvider,
                ventBoundOptions);
        }

        /// <summary>
        /// Creates a modeling data provider and hands it to DependencyResolver.ResolveSingle with
        /// the hearing aid configuration and the acoustic options feature before reading its data.
        /// It then offers one option per raw data row.
        /// </summary>
        public static SimulatedMonauralFbcSettingsViewModel CreatePickerForAmo2(Side side, SimulatedMonauralFbcSettingsProvider settingsProvider, IFittingInstrument instrument)
        {
            ITalnomexBasedAcousticModelingDataProvider modelDataProvider = new TalnomexBasedAcousticModelingDataProvider();
            var hacDefinition = instrument.VirtualHearingAid.HearingAidConfiguration;
            var aoFeature = instrument.VirtualHearingAid.GetComponent<IAcousticOptionsFeature>();

            DependencyResolver.ResolveSingle(modelDataProvider, new object[] {hacDefinition, aoFeature});

            var rawData = modelDataProvider.GetRawModelingRecdHAData();
            // Options are row indices labelled with their own number; e.g. a table with 3 rows
            // gives 0, 1, 2, which become -1, 0, 1, 2 after the insert below.
            var boundOptions = Enumerable.Range(0, rawData.RowCount).Select(s => new BoundItemString<int>(s, $"{s}")).ToList();
            boundOptions.Insert(0, new BoundItemString<int>(-1, "No Change"));

            // Set on the provider before the constructor writes the initial selections into it.
            settingsProvider.RecommendingForAmo2 = true;

            return new SimulatedMonauralFbcSettingsViewModel(
                side,
                settingsProvider,
                boundOptions);
        }

        public BoundItemString<int> SelectedVentRecommendation
        {
            get => _selectedVentRecommendation;
            set
            {
                // The provider is updated only when SetProperty returns true, so reassigning the
                // current item does not write to it again.
                if (SetProperty(ref _selectedVentRecommendation, value))
                {
                    _settingsProvider.TargetVentRecommendation = _selectedVentRecommendation.Item;
                }
            }
        }

        public Side Side { get; }

        public IEnumerable<BoundItemString<int>> VentRecommendationOptions { get; }

        /// <summary>
        /// Controls whether the vent picker is shown; it is false for the default picker's empty
        /// list.
        /// </summary>
        public bool DisplayVentRecommendationOptions => VentRecommendationOptions.Any();

        /// <summary>
        /// Lists every value of TEnum from Enum.GetValues, pairing a converted comparison value
        /// with its display label. A value the label function does not handle throws while the list
        /// is being built.
        /// </summary>
        private static List<BoundItemString<TCompare>> EnumerateOptions<TEnum, TCompare>(Func<TEnum, string> getString, Func<TEnum, TCompare> cast) where TEnum : Enum
        {
            return Enum.GetValues(typeof(TEnum)).Cast<TEnum>()
                       .Select(enumVal =>
                       {
                           var strVal = getString(enumVal);
                           return new BoundItemString<TCompare>(cast(enumVal), strVal);
                       })
                       .ToList();
        }

        /// <summary>
        /// Works like the two-type overload but keeps the enum value itself as the item.
        /// </summary>
        private static List<BoundItemString<TEnum>> EnumerateOptions<TEnum>(Func<TEnum, string> getString) where TEnum : Enum
        {
            return Enum.GetValues(typeof(TEnum)).Cast<TEnum>()
                       .Select(enumVal =>
                       {
                           var strVal = getString(enumVal);
                           return new BoundItemString<TEnum>(enumVal, strVal);
                       })
                       .ToList();
        }

        /// <summary>
        /// Maps the vent dictionary source to its vent vector enum; each cast to int keeps the
        /// enum's numeric value as the option item.
        /// </summary>
        private static List<BoundItemString<int>> GetVentOptions(VentOutDictionarySource ventSource)
        {
            switch (ventSource)
            {
                case VentOutDictionarySource.Ric:
                    return EnumerateOptions<VentVectorRic, int>(VectorStringRic, e => (int)e);
                case VentOutDictionarySource.StockCic:
                    return EnumerateOptions<VentVectorStockCic, int>(VectorStringStockCic, e => (int)e);
                case VentOutDictionarySource.Custom:
                    return EnumerateOptions<VentVectorCustom, int>(VectorStringCustom, e => (int)e);
                default:
                    throw new ArgumentOutOfRangeException(nameof(ventSource));
            }
        }

        /// <summary>
        /// Any enum member not listed here throws ArgumentOutOfRangeException when EnumerateOptions
        /// builds the list, so a new member needs a label in this method.
        /// </summary>
        private static string VectorStringCustom(VentVectorCustom item)
        {
            switch (item)
            {
                case VentVectorCustom.Occluded:
                    return "Occluded";
                case VentVectorCustom.SmallVent:
                    return "Small Vent";
                case VentVectorCustom.MediumVent:
                    return "Medium Vent";
                case VentVectorCustom.LargeVent:
                    return "Large Vent";
                default:
                    throw new ArgumentOutOfRangeException(nameof(item));
            }
        }

        private static string VectorStringRic(VentVectorRic item)
        {
            switch (item)
            {
                case VentVectorRic.EarbudOpen:
                    return "Earbud Open";
                case VentVectorRic.EarbudOccluded:
                    return "Earbud Occluded";
                case VentVectorRic.EarbudPower:
                    return "Earbud Power";
                case VentVectorRic.EarmoldLargeVent:
                    return "Earmold Large Vent";
                case VentVectorRic.EarmoldMediumVent:
                    return "Earmold Medium Vent";
                case VentVectorRic.EarmoldSmallVent:
                    return "Earmold Small Vent";
                case VentVectorRic.ApLargeVent:
                    return "AP Large Vent";
                case VentVectorRic.ApMediumVent:
                    return "AP Medium Vent";
                case VentVectorRic.ApSmallVent:
                    return "AP Small Vent";
                case VentVectorRic.NoVent:
                    return "No Vent";
                default:
                    throw new ArgumentOutOfRangeException(nameof(item));
            }
        }

        private static string VectorStringStockCic(VentVectorStockCic item)
        {
            switch (item)
            {
                case VentVectorStockCic.Open:
                    return "Open";
                case VentVectorStockCic.Occluded:
                    return "Occluded";
                case VentVectorStockCic.Power:
                    return "Power";
                default:
                    throw new ArgumentOutOfRangeException(nameof(item));
            }
        }

        public IEnumerable<BoundItemString<SimulatedTalnomexResultType>> GainMarginOptions { get; }

        public BoundItemString<SimulatedTalnomexResultType> SelectedGainMargin
        {
            get => _selectedResultType;
            set
            {
                if (SetProperty(ref _selectedResultType, value))
                {
                    // Pushes the chosen result type to the provider as the simulated outcome
                    // target, and only when the selection actually changes.
                    _settingsProvider.TargetResultType = _selectedResultType.Item;
                }
            }
        }

        /// <summary>
        /// The labels do not all mirror the enum names: LikelyStable reads "Healthy Gain Margin",
        /// Marginal reads "Small Gain Margin" and Failure reads "Force Exception".
        /// </summary>
        private static string GainMarginString(SimulatedTalnomexResultType item)
        {
            switch (item)
            {
                case SimulatedTalnomexResultType.NoFeedbackMeasured:
                    return "No Feedback Measured";
                case SimulatedTalnomexResultType.LikelyStable:
                    return "Healthy Gain Margin";
                case SimulatedTalnomexResultType.Success:
                    return "Success";
                case SimulatedTalnomexResultType.Marginal:
                    return "Small Gain Margin";
                case SimulatedTalnomexResultType.HasFeedbackPotential:
                    return "Feedback All Frequencies";
                case SimulatedTalnomexResultType.FeedbackInMfm:
                    return "Feedback in Mid-Frequency";
                case SimulatedTalnomexResultType.Failure:
                    return "Force Exception";
                default:
                    throw new ArgumentOutOfRangeException(nameof(item));
            }
        }
    }
}

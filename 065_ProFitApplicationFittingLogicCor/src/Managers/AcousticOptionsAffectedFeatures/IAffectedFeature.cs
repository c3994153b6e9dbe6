using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.Managers.AcousticOptionsAffectedFeatures
{
    /// <summary>
    /// A feature whose data is affected when an acoustic option is changed.
    /// </summary>
    public interface IAffectedFeature
    {
        /// <summary>
        /// True when the feature clears its data eagerly. What that means is left to the
        /// implementation.
        /// </summary>
        bool IsEager { get; }

        AffectedFeatureType AffectedFeatureType { get; }

        string FeatureDisplayName { get; }

        /// <summary>
        /// With the default argument (no sides), the set of sides checked is left to the
        /// implementation.
        /// </summary>
        FittingSide GetSidesToClearFeatureData(FittingSide sidesToCheck = default);

        /// <summary>
        /// Clears this feature's data on the given sides only.
        /// </summary>
        Task ClearFeatureForSidesAsync(FittingSide sidesToClear);
    }
}

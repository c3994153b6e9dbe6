using System.Linq;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace ProFit.Application.TechnicalToolbox.AudiologyFeatures
{
    /// <summary>
    /// Represents a view model out of a collection of adjustments. Useful for entities such as NR bands, which need to be gathered in a parent view model.
    /// </summary>
    public class AdjustmentCollectionViewModel<T> : FeatureViewModelBase
    {
        /// <summary>
        /// Initializes a viewmodel from a collection of adjustments. The names of the viewmodels are assigned automatically.
        /// </summary>
        /// <param name="adjustments">The collection of adjustments</param>
        /// <param name="name">The name of the collection</param>
        public AdjustmentCollectionViewModel(IEnumerable<IAdjustment<T>> adjustments, string name)
        {
            Name = name;
            // Children are named by position, for example "NR[0]" and "NR[1]" for a collection
            // named "NR".
            Children = adjustments.Select((adjustment, index) => CreateAdjustmentViewModel(adjustment, $"{name}[{index}]")).ToList();
        }

        /// <summary>
        /// Initializes a viewmodel from a collection of adjustments, with specified names.
        /// </summary>
        /// <param name="adjustments">The collection of adjustments</param>
        /// <param name="name">The name of the collection</param>
        /// <param name="keys">A list of strings to use as the adjustment names.</param>
        public AdjustmentCollectionViewModel(IEnumerable<IAdjustment<T>> adjustments, string name, IEnumerable<string> keys)
        {
            Name = name;
            // Zip stops at the shorter sequence, so adjustments without a key, or keys without an
            // adjustment, are dropped.
            Children = adjustments.Zip(keys, (adjustment, key) => CreateAdjustmentViewModel(adjustment, key)).ToList();
        }
    }
}

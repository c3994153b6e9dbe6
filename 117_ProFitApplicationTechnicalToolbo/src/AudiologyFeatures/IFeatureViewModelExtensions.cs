/*
 * Search predicate for the tree: a node matches when its name partially matches the search string
 * or any descendant matches; null Children count as no match.
 */
using System.Linq;

namespace ProFit.Application.TechnicalToolbox.AudiologyFeatures
{
    public static class IFeatureViewModelExtensions
    {
        public static bool IsMatch(this IFeatureViewModel featureViewModel, string searchString)
        {
            if (featureViewModel.Name.IsPartialMatch(searchString))
                return true;

            return featureViewModel?.Children?.Any(child => child.IsMatch(searchString)) ?? false;
        }
    }
}

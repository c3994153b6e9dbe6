/*
 * Event data that carries one recommendation value, set at construction and read-only after that.
 */
using System;

namespace PRINOZO.VirtualFitting.Services.AcousticOptionsSelection
{
    public class RecommendationChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Typed as object, so handlers cast it themselves.
        /// </summary>
        public object Recommendation { get; }

        public RecommendationChangedEventArgs(object recommendation)
        {
            Recommendation = recommendation;
        }
    }
}

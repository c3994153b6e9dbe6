using System.Collections.Generic;

namespace ProFit.DataTracking.DataTrackingObjects
{
    /// <summary>
    /// Struct holds the data to be tracked for AT and RT data.
    /// </summary>
    public struct TargetsData
    {
        /// <summary>
        /// Gets or sets the memory index.
        /// </summary>
        public int MemoryIndex { get; set; }

        /// <summary>
        /// Gets or sets the soft curve.
        /// </summary>
        public SortedList<int, double> SoftCurve { get; set; }

        /// <summary>
        /// Gets or sets the mid curve.
        /// </summary>
        public SortedList<int, double> MidCurve { get; set; }

        /// <summary>
        /// Gets or sets the loud curve.
        /// </summary>
        public SortedList<int, double> LoudCurve { get; set; }

        /// <summary>
        /// Gets or sets the max curve.
        /// </summary>
        public SortedList<int, double> MaxCurve { get; set; }
    }
}

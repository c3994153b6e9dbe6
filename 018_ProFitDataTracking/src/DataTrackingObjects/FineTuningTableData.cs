/*
 * Describes one fine tuning table adjustment as a direction, a row and column range and a side
 * number, and combines them into one string.
 */
using System.Globalization;

namespace ProFit.DataTracking.DataTrackingObjects
{
    /// <summary>
    /// an object for tracking fine tuning adjustments in the fine tuning table
    /// </summary>
    public class FineTuningTableData
    {
        public FineTuningTableData()
        {
            ChangeDirection = string.Empty;
            MaxRow = string.Empty;
            MinRow = string.Empty;
            MaxCol = string.Empty;
            MinCol = string.Empty;
            Side = 0;
        }

        public string ChangeDirection { get; set; }

        public string MaxRow { get; set; }

        public string MinRow { get; set; }

        public string MaxCol { get; set; }

        public string MinCol { get; set; }

        public int Side { get; set; }

        public string AdjustmentString
        {
            get
            {
                // Minimum corner comes before maximum; direction "Up" with rows 1 to 3 and columns
                // 2 to 4 gives "Up:1,2-3,4".
                return string.Format(CultureInfo.InvariantCulture, "{0}:{1},{2}-{3},{4}",
                    ChangeDirection,
                    MinRow, MinCol,
                    MaxRow, MaxCol);
            }
        }
    }
}

using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public static class AdjustmentExtensions
    {
        public static bool TrySetPosition<TPosition>(this IAdjustment<TPosition> adjustment, TPosition position)
        {
            adjustment.ThrowIfNull(nameof(adjustment));
            if (!adjustment.Enabled)
            {
                return false;
            }

            IPositionItem positionItem;
            if (!adjustment.PositionMap.TryGetPositionItem(position, out positionItem) || !positionItem.Enabled)
            {
                return false;
            }

            adjustment.Position = position;
            return true;
        }

        public static void SetClosestEnabledPosition(this IAdjustment<int> adjustment, int desiredPosition)
        {
            int first = adjustment.PositionMap.OrderedPositions.First();
            int last = adjustment.PositionMap.OrderedPositions.Last();
            desiredPosition = Math.Min(desiredPosition, Math.Max(first, last));
            desiredPosition = Math.Max(desiredPosition, Math.Min(first, last));

            if (desiredPosition < adjustment.Position)
            {
                foreach (var position in adjustment.PositionMap.OrderedPositions.OrderBy(x => x).Where(x => x >= desiredPosition && x < adjustment.Position))
                {
                    if (adjustment.PositionMap[position].Enabled)
                    {
                        adjustment.Position = position;
                        break;
                    }
                }
            }
            else if (desiredPosition > adjustment.Position)
            {
                foreach (var position in adjustment.PositionMap.OrderedPositions.OrderBy(x => x).Where(x => x <= desiredPosition && x > adjustment.Position).Reverse())
                {
                    if (adjustment.PositionMap[position].Enabled)
                    {
                        adjustment.Position = position;
                        break;
                    }
                }
            }
        }

        public static void SetClosestEnabledPositionWithRounding(this IAdjustment<int> adjustment, double desiredPosition)
        {
            int first = adjustment.PositionMap.OrderedPositions.First();
            int last = adjustment.PositionMap.OrderedPositions.Last();

            if (first < last)
            {
                desiredPosition = Math.Min(desiredPosition, last);
                desiredPosition = Math.Max(desiredPosition, first);
            }
            else
            {
                desiredPosition = Math.Min(desiredPosition, first);
                desiredPosition = Math.Max(desiredPosition, last);
            }

            var enabledPositions = adjustment.PositionMap.GetEnabledPositions().ToArray();
            if (enabledPositions.Length == 0)
            {
                return;
            }

            adjustment.Position = enabledPositions.OrderBy(x => Math.Abs(x - desiredPosition)).ThenByDescending(x => x).First();
        }

        public static void ForcePositionAndDisable<TPosition>(this IAdjustment<TPosition> adjustment, TPosition desiredPosition)
        {
            adjustment.ThrowIfNull(nameof(adjustment));
            adjustment.Enabled = true;
            try
            {
                adjustment.Position = desiredPosition;
            }
            finally
            {
                adjustment.Enabled = false;
            }
        }

        public static void SetPositionEvenIfDisabled<TPosition>(this IAdjustment<TPosition> adjustment, TPosition desiredPosition)
        {
            adjustment.ThrowIfNull(nameof(adjustment));
            var wasEnabled = adjustment.Enabled;
            adjustment.Enabled = true;
            try
            {
                adjustment.Position = desiredPosition;
            }
            finally
            {
                adjustment.Enabled = wasEnabled;
            }
        }
    }
}

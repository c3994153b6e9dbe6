/*
 * Sets which tube sizes are selectable from the BTE connector choice. An earhook connector allows
 * only ThickTube13 and always selects it. A thin tube connector allows every size except
 * ThickTube13 and moves a ThickTube13 selection to ThinTubeMedium3. Any other connector raises
 * InvalidDataException, and one shared instance is handed out lazily through Common.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation.Rules
{
    public class TubeSizePositionEnabledDependsOnBteConnectorPositionRule
        : IAdjustmentPositionDependencyRule<BteConnector, TubeSize>
    {
        #region Public Properties
        public static TubeSizePositionEnabledDependsOnBteConnectorPositionRule Common => ThreadSafe.LazyInit(ref _common, () => new TubeSizePositionEnabledDependsOnBteConnectorPositionRule());
        #endregion

        #region Private Fields
        private static TubeSizePositionEnabledDependsOnBteConnectorPositionRule _common;
        #endregion

        private TubeSizePositionEnabledDependsOnBteConnectorPositionRule()
        {
        }

        public void Apply(IReadOnlyAdjustment<BteConnector> changingAdjustment,
                          PositionChangedEventArgs<BteConnector> positionChangeInfo,
                          IAdjustment<TubeSize> affectedAdjustment)
        {
            // The returned values are not kept; the parameters themselves are used below.
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            IAdjustment<TubeSize> tubeSizeAdjustment = affectedAdjustment;

            BteConnector newBteConnectorPosition = changingAdjustment.Position;

            // ThickTube13 is enabled before it is selected and the others are disabled after, so
            // the selection never points at a disabled item. No deserialization check is made, so
            // this also runs while restoring.
            if (newBteConnectorPosition.IsEarhook())
            {
                // The map is indexed by ThickTube13 directly, so it is expected to hold that
                // position.
                tubeSizeAdjustment.PositionMap[TubeSize.ThickTube13].Enabled = true;
                tubeSizeAdjustment.Position = TubeSize.ThickTube13;

                foreach (TubeSize position in tubeSizeAdjustment.PositionMap.OrderedPositions.Where(x => x != TubeSize.ThickTube13))
                {
                    tubeSizeAdjustment.PositionMap[position].Enabled = false;
                }
            }
            else if (newBteConnectorPosition == BteConnector.ThinTube)
            {
                foreach (TubeSize position in tubeSizeAdjustment.PositionMap.OrderedPositions.Where(x => x != TubeSize.ThickTube13))
                {
                    tubeSizeAdjustment.PositionMap[position].Enabled = true;
                }

                // had to be set to thiktube earlier, which is now disabled
                if (tubeSizeAdjustment.Position == TubeSize.ThickTube13)
                {
                    tubeSizeAdjustment.Position = TubeSize.ThinTubeMedium3;
                }

                // Disabled only after the selection has left it.
                tubeSizeAdjustment.PositionMap[TubeSize.ThickTube13].Enabled = false;
            }
            else
            {
                throw new InvalidDataException(FormattableString.Invariant($"Unknown position of {newBteConnectorPosition}"));
            }
        }
    }
}

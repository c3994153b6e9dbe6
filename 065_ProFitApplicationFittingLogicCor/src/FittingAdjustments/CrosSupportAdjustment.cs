/*
 * Presents a CROS/BiCROS mode adjustment as an adjustment over three fixed environment names. One
 * dictionary drives the translation in both directions. Position holds no state of its own: reads
 * look up the name whose mode matches the wrapped adjustment, and writes store the mapped mode
 * back into it. The constructor subscribes to the wrapped adjustment's changes, and Dispose
 * removes that subscription.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    public class CrosSupportAdjustment : FittingAdjustmentBase<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName>
    {
        public PresetEnvironmentAdjustment ParentAdjustment { get; }
        
        public PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName ParentEnvironment { get; }

        public IAdjustment<CrosBiCrosMode> RealAdjustment { get; }

        /// <summary>
        /// Keys are the positions this adjustment offers and values are the wrapped adjustment's
        /// modes. Each mode appears once, so a reverse lookup by value finds at most one name.
        /// </summary>
        private Dictionary<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName, PRINOZO.VirtualFitting.Features.CROS.CrosBiCrosMode> AdjustmentDataMap = new Dictionary<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName, PRINOZO.VirtualFitting.Features.CROS.CrosBiCrosMode>
        {
            {new PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName("0_HearingAidOnly"), PRINOZO.VirtualFitting.Features.CROS.CrosBiCrosMode.HearingAidOnly },
            {new PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName("1_CROS"), PRINOZO.VirtualFitting.Features.CROS.CrosBiCrosMode.Cros },
            {new PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName("2_BiCROS"), PRINOZO.VirtualFitting.Features.CROS.CrosBiCrosMode.BiCros },
        };

        public CrosSupportAdjustment(PresetEnvironmentAdjustment parentAdj, PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName parentEnv, IAdjustment<CrosBiCrosMode> realAdjustment)
        {
            ParentAdjustment = parentAdj;
            ParentEnvironment = parentEnv;
            RealAdjustment = realAdjustment;

            UndoText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CROS);

            var adjPositions = AdjustmentDataMap.Keys.ToArray();
            // Both arrays enumerate the same dictionary, so index i of adjPositions,
            // localizationKeys and toolTipKeys refers to the same entry. Each label comes from the
            // wrapped map's item for that entry's mode.
            var localizationKeys = AdjustmentDataMap.Select(kvPair => realAdjustment.PositionMap[kvPair.Value].LabelStringKey).ToArray();
            var toolTipKeys = localizationKeys.Select(x => NGTranslationUtils.GetToolTipStringKeyFromPositionStringKey(x)).ToArray();
            RealAdjustment.PositionChanged += RealAdjustment_PositionChanged;
            UpdateAvailablePositions(adjPositions, localizationKeys, toolTipKeys);
        }

        private void RealAdjustment_PositionChanged(object sender, PositionChangedEventArgs<CrosBiCrosMode> e)
        {
            // The old position comes from mapping the wrapped event's old mode back to its name.
            // The new one is whatever Position maps from the wrapped adjustment when the event
            // arrives.
            var newPosition = AdjustmentDataMap.Where(kvPair => kvPair.Value == e.OldPosition)
                .Select(kvPair => kvPair.Key)
                .FirstOrDefault();
            OnPositionChanged(new PositionChangedEventArgs<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName>(newPosition, Position, false));
        }

        public override PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName Position
        {
            // A mode that is not in the dictionary yields the default EnvironmentName.
            get => AdjustmentDataMap.Where(kvPair => kvPair.Value == RealAdjustment.Position).Select(kvPair => kvPair.Key).FirstOrDefault();
            set
            {
                if (Position != value)
                {
                    OnPositionChanged(new PositionChangedEventArgs<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName>(Position, value, false));
                }

                // A name not in the dictionary makes the indexer throw KeyNotFoundException.
                RealAdjustment.Position = AdjustmentDataMap[value];
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (RealAdjustment != null)
            {
                // Stops the wrapped adjustment from calling back into this wrapper after disposal.
                RealAdjustment.PositionChanged -= RealAdjustment_PositionChanged;
            }

            base.Dispose(disposing);
        }
    }
}

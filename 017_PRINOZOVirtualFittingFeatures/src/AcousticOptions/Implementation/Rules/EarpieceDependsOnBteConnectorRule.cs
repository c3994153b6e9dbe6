/*
 * Enables and selects earpiece positions from the BTE connector choice: a thin tube allows Earbud
 * and ThinTubeEarmold, and any other connector allows only Earmold. One shared instance is handed
 * out through Common, and the private constructor keeps other instances from being made. A plain
 * Earmold found under a thin tube is migrated, to ThinTubeEarmold when restoring a saved session
 * and to Earbud when the user changed the connector.
 */
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation.Rules
{
    public class EarpieceDependsOnBteConnectorRule
        : IAdjustmentPositionDependencyRule<BteConnector, Earpiece>
    {
        #region Public Properties
        /// <summary>
        /// Created on first access through ThreadSafe.LazyInit and cached in _common.
        /// </summary>
        public static EarpieceDependsOnBteConnectorRule Common => ThreadSafe.LazyInit(ref _common, () => new EarpieceDependsOnBteConnectorRule());
        #endregion

        #region Private Fields
        private static EarpieceDependsOnBteConnectorRule _common;
        #endregion

        private EarpieceDependsOnBteConnectorRule()
        {
        }

        public void Apply(IReadOnlyAdjustment<BteConnector> changingAdjustment,
                          PositionChangedEventArgs<BteConnector> positionChangeInfo,
                          IAdjustment<Earpiece> affectedAdjustment)
        {
            IReadOnlyAdjustment<BteConnector> newAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            IAdjustment<Earpiece> affectedEarpieceAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            if (newAdjustment.Position == BteConnector.ThinTube)
            {
                SetPositionItemEnabledIfPresent(affectedEarpieceAdjustment, Earpiece.Earbud, true);
                SetPositionItemEnabledIfPresent(affectedEarpieceAdjustment, Earpiece.ThinTubeEarmold, true);

                // This check runs before Earmold is disabled below, so the current position moves
                // off Earmold before its item is switched off.
                if (affectedEarpieceAdjustment.Position == Earpiece.Earmold)
                {
                    // got to this point after deserializing
                    if (positionChangeInfo.IsDeserializing)
                    {
                        affectedEarpieceAdjustment.Position = Earpiece.ThinTubeEarmold;
                    }
                    else
                    {
                        // automatically switch to earbud if the user set bte to thin tube.
                        affectedEarpieceAdjustment.Position = Earpiece.Earbud;
                    }
                }

                SetPositionItemEnabledIfPresent(affectedEarpieceAdjustment, Earpiece.Earmold, false);
            }
            else
            {
                // Earmold is enabled before it is selected, and the other two are disabled only
                // after the selection has moved off them.
                SetPositionItemEnabledIfPresent(affectedEarpieceAdjustment, Earpiece.Earmold, true);
                affectedEarpieceAdjustment.Position = Earpiece.Earmold;
                SetPositionItemEnabledIfPresent(affectedEarpieceAdjustment, Earpiece.Earbud, false);
                SetPositionItemEnabledIfPresent(affectedEarpieceAdjustment, Earpiece.ThinTubeEarmold, false);
            }
        }

        /// <summary>
        /// Positions missing from this device's position map are skipped, so the rule works for
        /// maps that lack some earpiece types.
        /// </summary>
        private static void SetPositionItemEnabledIfPresent(IAdjustment<Earpiece> earpieceAdjustment,
                                                     Earpiece position,
                                                     bool enabled)
        {
            if (earpieceAdjustment.PositionMap.ContainsPosition(position))
            {
                earpieceAdjustment.PositionMap[position].Enabled = enabled;
            }
        }
    }
}

/*
 * Derives which earpiece positions may be chosen from the RIC receiver type, and selects a
 * matching earpiece. Apply hands the receiver position to one helper, which builds the allowed
 * list and the forced position, enables the allowed items, sets the position, relabels the earbud
 * item and then disables every other item in the map. Stock allows Earbud and RicEarmold and keeps
 * a current choice from those, otherwise picking an audiogram default; StockWithMic, CustomAP and
 * CustomHealthable each force their single earpiece. Any other receiver type raises an
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;

namespace PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation.Rules
{
    public class EarpieceDependsOnRicReceiverTypeRule
        : IAdjustmentPositionDependencyRule<RicReceiverType, Earpiece>
    {
        #region Private Fields
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        private readonly IPatientInformationFeature _patientInformationFeature;
        #endregion

        public EarpieceDependsOnRicReceiverTypeRule(IFittingConfigurationFeature fittingConfigurationFeature,
                                                    IPatientInformationFeature patientInformationFeature)
        {
            _fittingConfigurationFeature = fittingConfigurationFeature.ThrowIfNull(nameof(fittingConfigurationFeature));
            _patientInformationFeature = patientInformationFeature.ThrowIfNull(nameof(patientInformationFeature));
        }

        public void Apply(IReadOnlyAdjustment<RicReceiverType> changingAdjustment,
                          PositionChangedEventArgs<RicReceiverType> positionChangeInfo,
                          IAdjustment<Earpiece> affectedAdjustment)
        {
            IReadOnlyAdjustment<RicReceiverType> newAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            IAdjustment<Earpiece> affectedEarpieceAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            RicReceiverType position = newAdjustment.Position;

            SetEarpieceAdjustmentPositionEnableStates(affectedEarpieceAdjustment, position);
        }

        private void SetEarpieceAdjustmentPositionEnableStates(IAdjustment<Earpiece> earpieceAdjustment,
                                                               RicReceiverType receiverPosition)
        {
            IEnumerable<Earpiece> earpiecePositionsThatShouldBeEnabled;
            // Stays null when the current earpiece is already allowed under Stock, which leaves
            // the position unchanged.
            Earpiece newEarpiecePosition = null;

            if (receiverPosition == RicReceiverType.Stock)
            {
                earpiecePositionsThatShouldBeEnabled = new List<Earpiece>
                {
                    Earpiece.Earbud,
                    Earpiece.RicEarmold
                };

                // Example: Stock with current RicEarmold keeps RicEarmold. Stock with current
                // Earmold looks up the fitted side's audiogram and takes the default earpiece for
                // Stock.
                if (!earpiecePositionsThatShouldBeEnabled.Contains(earpieceAdjustment.Position))
                {
                    Side side = _fittingConfigurationFeature.Side.Position.AsEnum();
                    IAudiogram audiogramForSide = _patientInformationFeature.GetAudiogramForSide(side);

                    newEarpiecePosition = Earpiece.GetDefaultEarpieceGivenRICReceiverType(receiverPosition, audiogramForSide);
                }
            }
            else if (receiverPosition == RicReceiverType.StockWithMic)
            {
                earpiecePositionsThatShouldBeEnabled = new List<Earpiece>
                {
                    Earpiece.Earbud
                };

                newEarpiecePosition = Earpiece.Earbud;
            }
            else if (receiverPosition == RicReceiverType.CustomAP)
            {
                earpiecePositionsThatShouldBeEnabled = new List<Earpiece>
                {
                    Earpiece.CustomAPEarmold
                };

                newEarpiecePosition = Earpiece.CustomAPEarmold;
            }
            else if (receiverPosition == RicReceiverType.CustomHealthable)
            {
                earpiecePositionsThatShouldBeEnabled = new List<Earpiece>
                {
                    Earpiece.CustomHealthable
                };

                newEarpiecePosition = Earpiece.CustomHealthable;
            }
            else
            {
                // Reached for any receiver type other than the four handled above, before any item
                // state has been touched.
                throw new ArgumentException(FormattableString.Invariant($"Invalid RicReceiverType: {receiverPosition}"));
            }

            // Allowed positions are enabled first, so the position assigned next points at an
            // enabled item. Positions absent from the map are skipped.
            foreach (var earpiecePositionToEnable in earpiecePositionsThatShouldBeEnabled)
            {
                SetPositionItemEnabledStateIfPresent(earpieceAdjustment, earpiecePositionToEnable, true);
            }

            // need to set the position after setting the states
            if (newEarpiecePosition != null)
            {
                earpieceAdjustment.Position = newEarpiecePosition;
            }

            // The earbud item is relabelled on every receiver change, so leaving StockWithMic
            // restores the plain earbud label. Maps without an earbud item are left as they are.
            if (earpieceAdjustment.PositionMap.TryGetPositionItem(Earpiece.Earbud, out IPositionItem earbudPositionItem))
            {
                earbudPositionItem.LabelStringKey = receiverPosition == RicReceiverType.StockWithMic ? "Adjustment_Earpiece_ActiveEarbud" : "Adjustment_Earpiece_Earbud";
            }

            // Runs last, after the position has moved onto an allowed item, and switches off every
            // map position not in the allowed list.
            foreach (Earpiece earpiecePosition in earpieceAdjustment.PositionMap.OrderedPositions)
            {
                if (!earpiecePositionsThatShouldBeEnabled.Contains(earpiecePosition))
                {
                    SetPositionItemEnabledStateIfPresent(earpieceAdjustment, earpiecePosition, false);
                }
            }
        }

        /// <summary>
        /// Same presence check as in the other rules: a position not in this device's map is
        /// ignored.
        /// </summary>
        private static void SetPositionItemEnabledStateIfPresent(IAdjustment<Earpiece> earpieceAdjustment,
                                                          Earpiece position,
                                                          bool enabledState)
        {
            if (earpieceAdjustment.PositionMap.ContainsPosition(position))
            {
                earpieceAdjustment.PositionMap[position].Enabled = enabledState;
            }
        }
    }
}

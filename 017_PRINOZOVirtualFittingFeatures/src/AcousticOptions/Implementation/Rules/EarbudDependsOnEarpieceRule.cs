/*
 * Keeps the earbud adjustment in step with the earpiece choice. The earbud setting is live only
 * while the earpiece is Earbud; otherwise it gets a fallback value and is disabled. When the
 * earpiece is Earbud, the earbud's enabled positions can first be narrowed by the RIC receiver
 * type, and then a default is picked from the audiogram of the fitted side. During
 * deserialization, a restored earbud value other than Unknown is kept instead of recomputed, so
 * saved sessions come back as they were.
 */
using System.Diagnostics.Contracts;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;

namespace PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation.Rules
{
    public class EarbudDependsOnEarpieceRule
        : IAdjustmentPositionDependencyRule<Earpiece, Earbud>
    {
        #region Private Fields
        private readonly IHearingAidConfiguration _hearingAidConfiguration;
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        private readonly IPatientInformationFeature _patientInformationFeature;
        /// <summary>
        /// Optional. When null, the supported-earbud narrowing is skipped and the audiogram default
        /// is computed with no receiver type.
        /// </summary>
        private readonly IAdjustment<RicReceiverType> _ricReceiverTypeAdjustment;
        #endregion

        public EarbudDependsOnEarpieceRule(IHearingAidConfiguration hearingAidConfiguration,
                                           IFittingConfigurationFeature fittingConfigurationFeature,
                                           IPatientInformationFeature patientInformationFeature,
                                           IAdjustment<RicReceiverType> ricReceiverTypeAdjustment = null)
        {
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            _fittingConfigurationFeature = fittingConfigurationFeature.ThrowIfNull(nameof(fittingConfigurationFeature));
            _patientInformationFeature = patientInformationFeature.ThrowIfNull(nameof(patientInformationFeature));
			_ricReceiverTypeAdjustment = ricReceiverTypeAdjustment;
        }

        public void Apply(IReadOnlyAdjustment<Earpiece> changingAdjustment,
                          PositionChangedEventArgs<Earpiece> positionChangeInfo,
                          IAdjustment<Earbud> affectedAdjustment)
        {
            var newAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            var affectedEarbudAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            // Every earpiece other than Earbud takes the else branch, where the earbud adjustment
            // ends up disabled.
            if (newAdjustment.Position == Earpiece.Earbud)
            {
                if (_ricReceiverTypeAdjustment != null)
                {
                    AcousticOptionsFeature.EnableSupportedEarbudsOnPositionMap(_ricReceiverTypeAdjustment.Position, affectedAdjustment.PositionMap, affectedAdjustment);
                }

                // enable always
                affectedEarbudAdjustment.Enabled = true;

                // if deserializing, and the selection was valid
                if (positionChangeInfo.IsDeserializing && affectedEarbudAdjustment.Position != Earbud.Unknown)
                {
                    // Keeps the restored earbud. A restored Unknown falls through and gets the
                    // audiogram default instead.
                    return;
                }

                // The side comes from the fitting configuration, so the audiogram and the
                // resulting default are for the ear being fitted.
                Side side = _fittingConfigurationFeature.Side.Position.AsEnum();
                IAudiogram audiogramForSide = _patientInformationFeature.GetAudiogramForSide(side);
                affectedEarbudAdjustment.Position = Earbud.GetDefaultEarbudFromAudiogram(audiogramForSide, _ricReceiverTypeAdjustment?.Position);
            }
            else
            {
                // While deserializing, the restored earbud value is left untouched and only the
                // disabling below happens.
                if (!positionChangeInfo.IsDeserializing)
                {
                    affectedEarbudAdjustment.Enabled = true;
                    // The adjustment is enabled just before this assignment and disabled right
                    // after, so the fallback is stored while it is enabled. Shell code Arta1 falls
                    // back to Unknown; every other shell falls back to Occluded.
                    affectedEarbudAdjustment.Position = _hearingAidConfiguration.ShellCode == ShellCode.Arta1 ? Earbud.Unknown : Earbud.Occluded;
                }

                // disable always
                affectedEarbudAdjustment.Enabled = false;
            }
        }
    }
}

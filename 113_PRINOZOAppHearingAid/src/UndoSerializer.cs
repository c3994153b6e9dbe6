/*
 * Captures a virtual hearing aid's state as an undo snapshot and restores it later. Serialize
 * gathers the parameter values, minus some feedback cancellation and audiogram entries, and adds
 * byte blobs from the preset linking, fitting formula options, tinnitus spectral tilt and global
 * indicator group components. It then writes the whole UndoEntityV1 to the stream. Deserialize
 * reads that entity back inside an undo deserialization transaction, restores the parameters
 * first, then hands each non-empty blob to the matching component on the target. One serialization
 * strategy encodes both the outer entity and the nested blobs, so both directions use the same
 * encoding.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.UndoSerializer;
using System;
using System.IO;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// Saves and loads undo states.
    /// </summary>
    public class UndoSerializer : IUndoSerializer
    {
        #region Private member(s)

        /// <summary>
        /// A single strategy serves the outer entity and every nested blob, so what Serialize
        /// writes, Deserialize reads with the same encoding.
        /// </summary>
        private readonly ISerializationStrategy _serializationStrategy;

        #endregion // Private member(s)

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="UndoSerializer"/> class.
        /// </summary>
        public UndoSerializer()
        {
            _serializationStrategy = GpbSerializationStrategy.Common;
        }

        #endregion // Constructor(s)

        #region Public method(s)

        /// <summary>
        /// Saves an undo state.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target to which to save the undo state.</param>
        public void Serialize(IVirtualHearingAid source, Stream target)
        {
            // Values not meant to be written to an aid are included too, so the snapshot covers
            // the full parameter state. They are stored as anchored values and turned back into
            // modeled values against the target's electro-acoustic model on load.
            UndoEntityV1 undoEntity = new UndoEntityV1
            {
                ParameterValues = source.SerializationOrchestrator.Serialize(includeValuesNotToBeWrittenToAnAid: true).ToAnchoredValues(),
            };

            // When feedback cancellation is present, its six max stable gain parameters are
            // removed from the snapshot, so an undo leaves their current values in place. Each one
            // is skipped when the identifier provider or that identifier is null.
            var feedbackCanceller = source.GetComponent<IFeedbackCancellationFeatureInternal>();
            if (feedbackCanceller != null)
            {
                if (feedbackCanceller.FeedbackCancellationFeatureParameterIdentifierProvider?.FbcMaxStableGainDirectionalOff != null)
                {
                    undoEntity.ParameterValues.Remove(feedbackCanceller.FeedbackCancellationFeatureParameterIdentifierProvider.FbcMaxStableGainDirectionalOff);
                }

                if (feedbackCanceller.FeedbackCancellationFeatureParameterIdentifierProvider?.FbcMaxStableGainDirectionalOn != null)
                {
                    undoEntity.ParameterValues.Remove(feedbackCanceller.FeedbackCancellationFeatureParameterIdentifierProvider.FbcMaxStableGainDirectionalOn);
                }

                if (feedbackCanceller.FeedbackCancellationFeatureParameterIdentifierProvider?.FbcMaxStableGainHighFrequencyDirectionalOff != null)
                {
                    undoEntity.ParameterValues.Remove(feedbackCanceller.FeedbackCancellationFeatureParameterIdentifierProvider.FbcMaxStableGainHighFrequencyDirectionalOff);
                }

                if (feedbackCanceller.FeedbackCancellationFeatureParameterIdentifierProvider?.FbcMaxStableGainHighFrequencyDirectionalOn != null)
                {
                    undoEntity.ParameterValues.Remove(feedbackCanceller.FeedbackCancellationFeatureParameterIdentifierProvider.FbcMaxStableGainHighFrequencyDirectionalOn);
                }

                if (feedbackCanceller.FeedbackCancellationFeatureParameterIdentifierProvider?.FbcMaxStableGainOmniOff != null)
                {
                    undoEntity.ParameterValues.Remove(feedbackCanceller.FeedbackCancellationFeatureParameterIdentifierProvider.FbcMaxStableGainOmniOff);
                }

                if (feedbackCanceller.FeedbackCancellationFeatureParameterIdentifierProvider?.FbcMaxStableGainOmniOn != null)
                {
                    undoEntity.ParameterValues.Remove(feedbackCanceller.FeedbackCancellationFeatureParameterIdentifierProvider.FbcMaxStableGainOmniOn);
                }
            }

            // When the patient information feature is supported, the audiogram source, threshold,
            // no-response and uncomfortable-level entries are removed as well, so undo does not
            // restore them.
            if (source.IsComponentSupported<IPatientInformationFeature>())
            {
                undoEntity.ParameterValues.Remove(Mda.AudiogramAclSource);
                undoEntity.ParameterValues.Remove(Mda.AudiogramBclSource);
                undoEntity.ParameterValues.Remove(Mda.AudiogramUclSource);
                undoEntity.ParameterValues.Remove(Mda.AirConductionThresholds);
                undoEntity.ParameterValues.Remove(Mda.AirConductionNoResponses);
                undoEntity.ParameterValues.Remove(Mda.BoneConductionThresholds);
                undoEntity.ParameterValues.Remove(Mda.BoneConductionNoResponses);
                undoEntity.ParameterValues.Remove(Mda.UncomfortableThresholds);
            }

            IPresetLinkingFeature presetLinkingFeature = source.GetComponent<IPresetLinkingFeature>();
            // A missing component yields an empty array rather than null, and Deserialize treats a
            // zero-length blob as nothing to restore.
            undoEntity.LinkedPresetsBytes = presetLinkingFeature?.SerializeToBytes(_serializationStrategy) ?? new byte[0];

            IFittingFormulaOptions fittingFormulaOptions = source.GetComponent<IFittingFormulaOptions>();
            undoEntity.FittingFormulaOptionsBytes = fittingFormulaOptions?.SerializeToBytes(_serializationStrategy) ?? new byte[0];

            ITinnitusSpectralTiltService tinnitusSpectralTiltService = source.GetComponent<ITinnitusSpectralTiltService>();
            undoEntity.TinnitusSpectralTiltServiceBytes = tinnitusSpectralTiltService?.SerializeToBytes(_serializationStrategy) ?? new byte[0];

            IIndicatorsFeature indicatorsFeature = source.GetComponent<IIndicatorsFeature>();
            // Only the global indicator group, keyed by IndicatorGroupInfo.InfoId, is saved; other
            // groups are not part of the snapshot. A missing feature or missing group gives an
            // empty array.
            undoEntity.GlobalIndicatorGroupBytes = indicatorsFeature != null && indicatorsFeature.IndicatorGroups.ContainsKey(IndicatorGroupInfo.InfoId)
                ? indicatorsFeature.IndicatorGroups[IndicatorGroupInfo.InfoId].SerializeToBytes(_serializationStrategy)
                : new byte[0];

            // UndoEntityV1 is registered as the known type, and Deserialize requests its
            // serializer the same way so the two match.
            ISerializer<UndoEntityV1> serializer = _serializationStrategy.GetSerializer<UndoEntityV1>(new[] { typeof(UndoEntityV1) });
            serializer.Serialize(undoEntity, target);
        }

        /// <summary>
        /// Loads an undo state.
        /// </summary>
        /// <param name="source">The source from which to load the undo state.</param>
        /// <param name="target">The target to pour the undo state into.</param>
        public void Deserialize(Stream source, IVirtualHearingAid target)
        {
            // The returned value is null when the target has no undo serializer service. A using
            // statement accepts null and then disposes nothing, so restoration still runs, just
            // without a transaction.
            using (BeginUndoDeserializationTransaction(target))
            {
                ISerializer<UndoEntityV1> serializer = _serializationStrategy.GetSerializer<UndoEntityV1>(new[] { typeof(UndoEntityV1) });
                UndoEntityV1 undoEntity = serializer.Deserialize(source);

                // Parameter values are restored first, before any component blob is applied.
                target.SerializationOrchestrator.Deserialize(undoEntity.ParameterValues.ToModeledValues(target.ElectroAcousticModel));

                // The null-conditional length check is false for both a null and an empty array,
                // so nothing is applied; a target without the feature is skipped as well.
                if (undoEntity.LinkedPresetsBytes?.Length > 0)
                {
                    var presetLinkingFeature = target.GetComponent<IPresetLinkingFeature>();
                    presetLinkingFeature?.DeserializeFromBytes(undoEntity.LinkedPresetsBytes, _serializationStrategy);
                }

                var indicatorsFeature = target.GetComponent<IIndicatorsFeature>();
                // Applied only when the target already has the global group; the blob is never
                // used to create that group.
                if (undoEntity.GlobalIndicatorGroupBytes?.Length > 0 &&
                    indicatorsFeature?.IndicatorGroups.ContainsKey(IndicatorGroupInfo.InfoId) == true)
                {
                    indicatorsFeature.IndicatorGroups[IndicatorGroupInfo.InfoId].DeserializeFromBytes(undoEntity.GlobalIndicatorGroupBytes, _serializationStrategy);
                }

                IFittingFormulaOptions fittingFormulaOptions = target.GetComponent<IFittingFormulaOptions>();
                if (undoEntity.FittingFormulaOptionsBytes?.Length > 0 && fittingFormulaOptions != null)
                {
                    fittingFormulaOptions.DeserializeFromBytes(undoEntity.FittingFormulaOptionsBytes, _serializationStrategy);
                }

                ITinnitusSpectralTiltService tinnitusSpectralTiltService = target.GetComponent<ITinnitusSpectralTiltService>();
                // Same skip rules as above: an empty blob or a missing service leaves the current
                // spectral tilt state unchanged.
                if (undoEntity.TinnitusSpectralTiltServiceBytes?.Length > 0)
                {
                    tinnitusSpectralTiltService?.DeserializeFromBytes(undoEntity.TinnitusSpectralTiltServiceBytes, _serializationStrategy);
                }
            }
        }

        #endregion // Public method(s)

        #region Private method(s)

        /// <summary>
        /// Returns the transaction from the target's undo serializer service, or null when that
        /// service is absent.
        /// </summary>
        private IDisposable BeginUndoDeserializationTransaction(IVirtualHearingAid virtualHearingAid)
        {
            return virtualHearingAid.GetComponent<IUndoSerializerService>()?.BeginUndoDeserializationTransaction();
        }

        #endregion // Private method(s)
    }
}

/*
 * Copies virtual hearing aid creation data so that the MECO feature entry gains one extra
 * capability key chosen by the subclass, while the source objects stay untouched. The feature data
 * dictionary is rebuilt entry by entry. A new feature factory context is made around it with every
 * other member of the original context. New creation data then wraps that context together with
 * the original factories, service context and other members.
 */
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.HearingAid.Factory
{
    /// <summary>
    /// Subclasses differ only in the capability key they pass to the constructor.
    /// </summary>
    public abstract class ModifyCreationDataForMecoClonedHearingAidBase : IModifyCreationDataForMecoClonedHearingAid
    {
        /// <summary>
        /// Exact, case-sensitive name of the feature entry whose capabilities are extended; all
        /// other entries are copied by reference.
        /// </summary>
        private const string _featureDictionaryKey = "MECO";

        /// <summary>
        /// Added with a null value; it must not already be among the MECO capabilities, because
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        private readonly string _capabilityKey;

        public ModifyCreationDataForMecoClonedHearingAidBase(string capabilityKey)
        {
            _capabilityKey = capabilityKey;
        }

        /// <summary>
        /// Example: features {MECO: caps {X: 1}, Other: d} with key MecoClone yield {MECO: new data
        /// with caps {X: 1, MecoClone: null} and the same adjustment dictionary, Other: the same
        /// d}. With no MECO entry, the result is a plain copy with no capability added.
        /// </summary>
        public VirtualHearingAidCreationData GetModifiedCreationDataForMecoClonedHearingAid(VirtualHearingAidCreationData virtualHearingAidCreationData)
        {
            var originalFactoryContext = virtualHearingAidCreationData.FeatureFactoryContext;
            var originalFeatureDataDictionary = originalFactoryContext.FeatureDataDictionary;
            // Writing into a new dictionary, sized to the original, keeps the caller's dictionary
            // unmodified.
            var newFeatureDictionary = new Dictionary<string, FeatureData>(originalFeatureDataDictionary.Count);
            foreach (var originalKey in originalFeatureDataDictionary.Keys)
            {
                if (originalKey == _featureDictionaryKey)
                {
                    var originalCapabilities = originalFeatureDataDictionary[_featureDictionaryKey].Capabilities;
                    // The extra slot in the capacity is for the one added key.
                    var newCapabilities = new Dictionary<string, string>(originalCapabilities.Count + 1);
                    foreach (var originalCapabilityKey in originalCapabilities.Keys)
                    {
                        newCapabilities.Add(originalCapabilityKey, originalCapabilities[originalCapabilityKey]);
                    }
                    newCapabilities.Add(_capabilityKey, null);

                    // Only adjustment data and capabilities are set on the new feature data, and
                    // the adjustment dictionary object is shared with the original rather than
                    // copied.
                    var newFeatureData = new FeatureData()
                    {
                        AdjustmentDataDictionary = originalFeatureDataDictionary[originalKey].AdjustmentDataDictionary,
                        Capabilities = newCapabilities
                    };
                    newFeatureDictionary.Add(originalKey, newFeatureData);
                }
                else
                {
                    newFeatureDictionary.Add(originalKey, originalFeatureDataDictionary[originalKey]);
                }
            }
            // Every context member except the feature dictionary is carried over from the original
            // context.
            var newFactoryContext = new FeatureFactoryContext(
                newFeatureDictionary,
                originalFactoryContext.ModelInputCollection,
                originalFactoryContext.HearingAidConfiguration,
                originalFactoryContext.FirmwareConfigurationVersion,
                originalFactoryContext.LogicalParameterInterfaceVersion,
                originalFactoryContext.PresetConfiguration,
                originalFactoryContext.ChannelConfiguration,
                originalFactoryContext.ParameterValueProviderFactory,
                originalFactoryContext.AdjustmentFactory,
                originalFactoryContext.PositionMapFactory,
                originalFactoryContext.RepositoryContainer,
                originalFactoryContext.ParameterPropertyAndQuantizationAccess,
                originalFactoryContext.FactoryOptions,
                originalFactoryContext.Logger);
            // Only the feature factory context differs from the input; the service factory
            // context, including its factory options, is reused.
            return new VirtualHearingAidCreationData(
                virtualHearingAidCreationData.FeatureFactories,
                virtualHearingAidCreationData.ServiceFactories,
                newFactoryContext,
                virtualHearingAidCreationData.ServiceFactoryContext,
                virtualHearingAidCreationData.CommonDataPath,
                virtualHearingAidCreationData.RepositoryContainer,
                virtualHearingAidCreationData.ModelDiscoveryMechanism,
                virtualHearingAidCreationData.ParameterPropertyAndQuantizationAccess,
                virtualHearingAidCreationData.InitialParameterValueProvider,
                virtualHearingAidCreationData.ApplicationCache,
                virtualHearingAidCreationData.Logger);
        }
    }
}

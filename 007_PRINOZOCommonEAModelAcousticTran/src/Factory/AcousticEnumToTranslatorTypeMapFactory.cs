/*
 * Builds the lookup from each acoustic translator kind to the class that implements it, for the
 * platform in the creation context. The factory accepts every context and is registered under the
 * map interface. CreateComponent reads the firmware platform once and derives a Piccolo flag from
 * it. Each dictionary entry either names one class for all platforms or goes through the local
 * Pick helper, and one entry is added only when the flag is set. The finished dictionary is handed
 * to AcousticEnumToTranslatorTypeMap.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel.AcousticTranslations.Implementation;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Factory
{
    /// <summary>
    /// Maps each translator kind to its class. The Piccolo platforms, whose digital levels have the
    /// opposite sign, take the Piccolo classes where there are such.
    /// </summary>
    public class AcousticEnumToTranslatorTypeMapFactory : ComponentFactory<EAModelCreationContext>
    {
        /// <summary>
        /// Always true, so this factory serves every creation context; platform differences are
        /// resolved inside CreateComponent instead of by choosing between factories.
        /// </summary>
        public override bool IsComponentSupportedFor(EAModelCreationContext context) => true;

        public override Type ComponentType => typeof(IAcousticEnumToTranslatorTypeMap);

        public override object CreateComponent(EAModelCreationContext context)
        {
            // A null configuration version falls back to Unknown, so the lines below never touch a
            // null platform.
            var platform = context.FirmwareConfigurationVersion?.FirmwarePlatform ?? FirmwarePlatform.Unknown;
            // Unknown is excluded before IsPiccolo is asked, so a platform that could not be
            // identified always gets the common classes.
            var piccolo = platform != FirmwarePlatform.Unknown && platform.IsPiccolo();
            // Pick closes over piccolo. For example, the DiagnosisTranslator entry gets
            // DiagnosisTranslatorPiccolo on a Piccolo platform and DiagnosisTranslator elsewhere.
            // Entries that skip Pick use the same class on every platform.
            Type Pick(Type common, Type piccoloType) => piccolo ? piccoloType : common;

            var map = new Dictionary<AcousticTranslatorType, Type>
            {
                [AcousticTranslatorType.CompressionThresholdTranslator] = Pick(typeof(CompressionThresholdTranslator), typeof(CompressionThresholdTranslatorPiccolo)),
                [AcousticTranslatorType.AssumedFrequencyCompressionThresholdTranslator] = typeof(AssumedFrequencyCompressionThresholdTranslator),
                [AcousticTranslatorType.AssumedFrequencyCompressionThresholdTranslatorForInts] = Pick(typeof(AssumedFrequencyCompressionThresholdTranslatorForInts), typeof(AssumedFrequencyCompressionThresholdTranslatorForIntsPiccolo)),
                [AcousticTranslatorType.AssumedFrequencyCompressionThresholdTranslatorForManyInts] = Pick(typeof(AssumedFrequencyCompressionThresholdTranslatorForManyInts), typeof(AssumedFrequencyCompressionThresholdTranslatorForManyIntsPiccolo)),
                [AcousticTranslatorType.DiagnosisTranslator] = Pick(typeof(DiagnosisTranslator), typeof(DiagnosisTranslatorPiccolo)),
                [AcousticTranslatorType.DTMFTranslator] = typeof(DTMFTranslator),
                [AcousticTranslatorType.EnvironmentalDetectionTranslator] = typeof(EnvironmentalDetectionTranslator),
                [AcousticTranslatorType.GainTranslator] = typeof(GainTranslator),
                [AcousticTranslatorType.NoiseGenTranslator] = Pick(typeof(NoiseGenTranslator), typeof(NoiseGenTranslatorPiccolo)),
                [AcousticTranslatorType.NoiseManagerTranslator] = typeof(NoiseManagerTranslator),
                [AcousticTranslatorType.OCLTranslator] = Pick(typeof(OCLTranslator), typeof(OCLTranslatorPiccolo)),
                [AcousticTranslatorType.RawGainTranslator] = typeof(RawGainTranslator),
                [AcousticTranslatorType.ToneLevelTranslator] = typeof(ToneLevelTranslator),
                [AcousticTranslatorType.IndexedToneLevelTranslator] = typeof(IndexedToneLevelTranslator),
                [AcousticTranslatorType.MultiToneLevelTranslator] = Pick(typeof(MultiToneLevelTranslator), typeof(MultiToneLevelTranslatorPiccolo)),
            };
            // The ForManyDoubles kind exists in the map only for Piccolo platforms; on any other
            // platform, including Unknown, the dictionary holds no entry for it at all.
            if (piccolo)
            {
                map[AcousticTranslatorType.AssumedFrequencyCompressionThresholdTranslatorForManyDoubles] = typeof(AssumedFrequencyCompressionThresholdTranslatorForManyDoublesPiccolo);
            }
            return new AcousticEnumToTranslatorTypeMap(map);
        }
    }
}

/*
 * Holds a read-only lookup from translator enum values to the Type for each one, set once in the
 * constructor; a null argument gives an empty map instead.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class AcousticEnumToTranslatorTypeMap : IAcousticEnumToTranslatorTypeMap
    {
        public AcousticEnumToTranslatorTypeMap(
            IReadOnlyDictionary<AcousticTranslatorType, Type> initialDictionary)
        {
            EnumToTypeMap = initialDictionary ?? new Dictionary<AcousticTranslatorType, Type>();
        }

        public IReadOnlyDictionary<AcousticTranslatorType, Type> EnumToTypeMap { get; }
    }
}

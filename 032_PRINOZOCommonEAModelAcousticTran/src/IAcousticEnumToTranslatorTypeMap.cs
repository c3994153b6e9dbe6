using System;
using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.AcousticTranslations
{
    /// <summary>
    /// Defines a component that maps one AcousticTranslatorType enum instance to its corresponding concrete Type.  For example, AcousticTranslatorType.CompressionThresholdTranslator ==> typeof(CompressionThresholdTranslator)
    /// </summary>
    public interface IAcousticEnumToTranslatorTypeMap
    {
       /// <summary>
        /// Gets the dictionary which contains the AcousticTranslatorType enum instance as a key, and the corresponding concrete Type as the value.
       /// </summary>
       IReadOnlyDictionary<AcousticTranslatorType, Type> EnumToTypeMap { get; }
    }
}

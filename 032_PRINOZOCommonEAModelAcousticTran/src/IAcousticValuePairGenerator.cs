/*
 * Declares conversions through an electroacoustic model. These filter an identifier list down to
 * its digital or acoustic members, build one acoustic value pair from either a digital or an
 * acoustic value, and turn digital, anchored or read-only modeled instrument values into modeled
 * ones.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations
{
    /// <summary>
    /// Creates acoustic value pairs for the parameters that have an acoustic translation in a model.
    /// </summary>
    public interface IAcousticValuePairGenerator
    {
        IReadOnlyCollection<ParameterIdentifier> GetDigitalParametersFromList(IReadOnlyCollection<ParameterIdentifier> sourceList, IElectroAcousticModel eaModel);

        IReadOnlyCollection<ParameterIdentifier> GetAcousticParametersFromList(IReadOnlyCollection<ParameterIdentifier> sourceList, IElectroAcousticModel eaModel);

        /// <summary>
        /// The pair is returned as object, so callers must cast the result.
        /// </summary>
        object GenerateAcousticValuePairFromDigital(IElectroAcousticModel eaModel, ParameterIdentifier parameterIdentifier, object digitalValue);

        object GenerateAcousticValuePairFromAcoustic(IElectroAcousticModel eaModel, ParameterIdentifier parameterIdentifier, object acousticValue);

        /// <summary>
        /// Non-acoustic parameters are carried into the result unless false is passed.
        /// </summary>
        ModeledInstrumentValues ConvertDigitalInstrumentValuesToModeled(IElectroAcousticModel eaModel, DigitalInstrumentValues div, bool alsoIncludeNonAcousticParamsInResult = true);

        ModeledInstrumentValues ConvertAnchoredInstrumentValuesToModeled(IElectroAcousticModel eaModel, AnchoredInstrumentValues uiv, bool alsoIncludeNonAcousticParamsInResult = true);

        ModeledInstrumentValues ConvertReadOnlyModeledInstrumentValuesToModeled(IElectroAcousticModel eaModel, ReadOnlyModeledInstrumentValues rmiv, bool alsoIncludeNonAcousticParamsInResult = true);
    }
}

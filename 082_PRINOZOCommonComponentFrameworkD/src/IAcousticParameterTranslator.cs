using System;

namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Translates the values of one parameter between its digital and acoustic frames.
    /// </summary>
    public interface IAcousticParameterTranslator
    {
        ParameterIdentifier AssociatedParameterIdentifier { get; }

        Type ParameterType { get; }

        event EventHandler TranslationChanged;

        object CreatePairFromDigitalValue(object digitalValue, AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Acoustic);

        object CreatePairFromAcousticValue(object acousticValue, AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Acoustic);
    }
}

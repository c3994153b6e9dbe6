using System;

namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// A value anchored in the acoustic or digital frame, with its counterpart in the other frame.
    /// </summary>
    public interface IAcousticValuePair
    {
        /// <summary>Raised when the anchored value changes.</summary>
        event EventHandler Changed;

        /// <summary>The frame whose value is held; the other is converted on demand.</summary>
        AnchoredAcousticProperty AnchoredProperty { get; }

        object AcousticValue { get; set; }

        object DigitalValue { get; set; }

        object AnchoredValue { get; set; }

        IAcousticValuePair Clone();

        IReadOnlyAcousticValuePair ToReadOnly();
    }

    public interface IAcousticValuePair<T> : IAcousticValuePair
    {
        new T AcousticValue { get; set; }

        new T DigitalValue { get; set; }

        new T AnchoredValue { get; set; }

        new IAcousticValuePair<T> Clone();

        new IReadOnlyAcousticValuePair<T> ToReadOnly();
    }
}

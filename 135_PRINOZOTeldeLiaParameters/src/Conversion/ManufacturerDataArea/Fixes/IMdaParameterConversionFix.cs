using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.TeldeLia.Parameters.Conversion.ManufacturerDataArea.Fixes
{
    /// <summary>
    /// Repairs manufacturer data area values that an older firmware stored wrongly, in place.
    /// </summary>
    public interface IMdaParameterConversionFix
    {
        bool IsApplicable(DigitalInstrumentValues values);

        void Apply(DigitalInstrumentValues values);
    }
}

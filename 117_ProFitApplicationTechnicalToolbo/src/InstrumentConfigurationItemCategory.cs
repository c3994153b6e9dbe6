using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary> Categories of the instrument configuration items </summary>
    public class InstrumentConfigurationItemCategory : StringEnumerationBase
    {
        /// <summary> Initializes a new instance of the <see cref="InstrumentConfigurationItemCategory"/> class. </summary>
        public InstrumentConfigurationItemCategory()
        { }

        /// <summary> Initializes a new instance of the <see cref="InstrumentConfigurationItemCategory"/> class. </summary>
        /// <param name="category"> The name of the category </param>
        public InstrumentConfigurationItemCategory(string category) : base(category)
        { }

        /// <summary> Hearing Aid Configuration category </summary>
        public static InstrumentConfigurationItemCategory HearingAidConfiguration = new InstrumentConfigurationItemCategory("Hearing Aid Configuration");

        /// <summary> Marketing Configuration category </summary>
        public static InstrumentConfigurationItemCategory MarketingConfiguration = new InstrumentConfigurationItemCategory("Marketing Configuration");

        /// <summary> Miscellaneous Configuration category </summary>
        public static InstrumentConfigurationItemCategory Miscellaneous = new InstrumentConfigurationItemCategory("Miscellaneous");

        /// <summary> Live Device Details category </summary>
        public static InstrumentConfigurationItemCategory LiveDeviceDetails = new InstrumentConfigurationItemCategory("Live Device Details");

        /// <summary> Software Version Details category </summary>
        public static InstrumentConfigurationItemCategory SoftwareDetails = new InstrumentConfigurationItemCategory("Software Details");

    }
}

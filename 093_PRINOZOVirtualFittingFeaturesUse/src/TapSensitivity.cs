using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.UserControls
{
    /// <summary>
    ///     A string enumeration containing the settings for the Virtual Fitting tap sensitivity adjustment.
    /// </summary>
    public class TapSensitivity : StringEnumerationBase<TapSensitivity>
    {
        #region Constructors

        /// <summary>
        ///     Constructs this instance with the specified sensitivity value.
        /// </summary>
        public TapSensitivity(string sensitivity) : base(sensitivity)
        {
        }

        /// <summary>
        /// Parameterless constructor kept alongside the string one, leaving the value to the base
        /// class.
        /// </summary>
        public TapSensitivity() { }

        #endregion

        #region Method and Properties

        #region High

        /// <summary>
        /// The three levels are shared static instances, so comparisons against High, Nominal and
        /// Low match these instances.
        /// </summary>
        public static TapSensitivity High { get; } = new TapSensitivity("High");

        #endregion

        #region Nominal

        public static TapSensitivity Nominal { get; } = new TapSensitivity("Nominal");

        #endregion

        #region Low

        public static TapSensitivity Low { get; } = new TapSensitivity("Low");

        #endregion

        #endregion
    }
}

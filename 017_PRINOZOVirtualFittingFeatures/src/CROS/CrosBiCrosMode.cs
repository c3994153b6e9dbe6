using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.CROS
{
    /// <summary>
    /// Describes the CROS/BiCros options.
    /// </summary>
    public class CrosBiCrosMode : StringEnumerationBase<CrosBiCrosMode>
    {
        /// <summary>
        /// Default constructor necessary for an enum
        /// </summary>
        public CrosBiCrosMode()
        {
            // Default constructor necessary for an enum
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrosBiCrosMode"/> class, using CROS and bi-CROS syntax defined in ZenrovioLink.
        /// </summary>
        /// <param name="setting">CROS or bi-CROS Syntax</param>
        public CrosBiCrosMode(string setting)
            : base(setting)
        {
        }

        /// <summary>
        /// CROS/BiCROS mode: HearingAidOnly
        /// </summary>
        public static CrosBiCrosMode HearingAidOnly { get; } = new CrosBiCrosMode("HearingAidOnly");

        /// <summary>
        /// CROS/BiCROS mode: CROS
        /// </summary>
        public static CrosBiCrosMode Cros { get; } = new CrosBiCrosMode("CROS");

        /// <summary>
        /// CROS/BiCROS mode: BiCROS
        /// </summary>
        public static CrosBiCrosMode BiCros { get; } = new CrosBiCrosMode("BiCROS");
    }
}

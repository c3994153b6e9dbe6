namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    using System.ComponentModel;

    /// <summary>
    /// This enum enumerates the acceptable gender values.
    /// </summary>
    public enum Gender
    {
        /// <summary>
        /// Male client
        /// </summary>
        [Description("PatientViewer_Male")]
        Male,
        /// <summary>
        /// Female client
        /// </summary>
        [Description("PatientViewer_Female")]
        Female,
        /// <summary>
        /// Unknown client type
        /// </summary>
        [Description("PatientViewer_Unknown")]
        Unknown
    }
}

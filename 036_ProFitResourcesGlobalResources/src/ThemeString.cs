/*
 * Names the themeable strings, with implicit values from zero, so
 * HearingAidFittingSupportEMailAddress is 0 and SupportReceiverChange is 10.
 */
namespace ProFit.Resources.GlobalResources
{
    /// <summary>
    /// The themeable strings we can set
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum ThemeString
    {
        HearingAidFittingSupportEMailAddress,
        InspireHelpRelativePath,
        ShowLifestyleSolutions,
        SupportDeviceReadRule,
        SupportAcousticOptions,
        SupportHearingAidTest,
        Supports2ccGainAndOutput,
        SupportsMaxOutput,
        SupportsVerificationReport,
        SupportMatricesOnSimulateProducts,
        /// <summary>
        /// The trailing comma lets a member be appended without editing this line, and appending
        /// keeps earlier values unchanged.
        /// </summary>
        SupportReceiverChange,
    }
}

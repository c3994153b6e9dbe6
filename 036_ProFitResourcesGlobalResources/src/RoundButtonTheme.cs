using System.Reflection;

namespace ProFit.Resources.GlobalResources
{
    /// <summary>
    /// The RoundButton themes that we can display
    /// Additional shapes requires changes to RoundButtonImageGenerator, New image generated for ProFit
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum RoundButtonTheme
    {
        /// <summary>
        /// Adding a member here also requires matching image support, as the summary notes.
        /// </summary>
        PrimaryButton,
        SecondaryButton
    }
}

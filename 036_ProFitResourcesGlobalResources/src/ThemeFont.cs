using System.Linq;

namespace ProFit.Resources.GlobalResources
{
    /// <summary>
    /// The various fonts we can choose from
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum ThemeFont
    {
        /// <summary>
        /// The name is what gets looked up, so renaming a member changes which font is found.
        /// </summary>
        ButtonPrimary,
        ButtonSecondary,
        GroupTitle,
        WindowsControlDefault,
        Normal
    }
}

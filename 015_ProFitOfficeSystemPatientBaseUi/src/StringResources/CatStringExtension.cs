using System.Windows.Markup;

namespace ProFit.OfficeSystem.PatientBase.Ui.StringResources
{
    /// <summary>
    /// representing a markup extension returning a localized string.
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class CatStringExtension : ProFit.Resources.GlobalResources.CatStringExtension
    {
        /// <summary>
        /// CatStringExtension constructor.
        /// </summary>
        public CatStringExtension()
        {
        }
        /// <summary>
        /// CatStringExtension constructor with key.
        /// </summary>
        /// <param name="stringKey">The string key.</param>
        public CatStringExtension(string stringKey) : base(stringKey)
        {
        }
        /// <summary>
        /// Gets the localization.
        /// </summary>
        protected override string GetTranslation()
        {
            // Looks the key up in the PatientBase string table rather than the base class's table.
            return PatientBaseTranslator.GetString(StringKey);
        }
    }
}

using System.Collections.Concurrent;
using System.Windows.Markup;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.Resources.GlobalResources;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;

/// <summary>
/// Translation extension for Device Guide report  which relies on the <see cref="DeviceGuideTranslator"/>.
/// </summary>
[MarkupExtensionReturnType(typeof(string))]
public class DeviceGuideTranslationExtension : CatStringExtension
{
    /// <summary>
    /// Default constructor. <see cref="StringKey"/> must be set separately if using this default constructor.
    /// </summary>
    public DeviceGuideTranslationExtension()
    {
    }

    /// <summary>
    /// Constructor that accepts a <see cref="StringKey"/> parameter.
    /// </summary>
    /// <param name="stringKey">string key used to look up translation</param>
    public DeviceGuideTranslationExtension(string stringKey)
    {
        StringKey = stringKey;
    }

    /// <inheritdoc />
    public override string StringKey { get; set; }

    /// <inheritdoc />
    public override string? DesignerFallback { get; set; }

    protected override string GetTranslation()
    {
        // In the designer the translator context is not set up, so the base lookup and its
        // designer fallback are used instead of the report translator.
        if (WpfDesignerUtilities.IsInDesignMode())
        {
            return base.GetTranslation();
        }

        // Reads through the static translator, so the text follows whatever audience and locale
        // were last passed to SetTranslatorContext before this extension was evaluated.
        return DeviceGuideTranslator.GetProFitString(StringKey);
    }
}

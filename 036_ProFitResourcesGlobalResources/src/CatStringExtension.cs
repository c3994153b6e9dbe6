/*
 * Markup extension that looks StringKey up through UITranslator, applies optional format arguments
 * and can push later results back into its target. ProvideValue remembers the target object and
 * dependency property. After that, setting FormatParameters or FormatParameter1, or a
 * TranslationContext.ContextChanged event, recomputes GetValue and writes it with SetValue. The
 * event is subscribed only by the key constructor, and only when the ShowTranslationStrings app
 * setting is exactly "True". A missing translation yields the key prefixed with "zzz" at runtime,
 * and the designer fallback or the key at design time.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using ProFit.Framework.Components;

namespace ProFit.Resources.GlobalResources;

/// <summary>
/// CATstring is a defined term that refers to an
/// internationalized, updatable string.
/// </summary>
[MarkupExtensionReturnType(typeof(string))]
public class CatStringExtension : MarkupExtension
{
    object[]? _FormatParameters;
    object? _FormatParameter1;

    /// <summary>
    /// Filled only when ProvideValue's target is a dependency property on a DependencyObject;
    /// otherwise both stay null and UpdateTargetProperty does nothing.
    /// </summary>
    DependencyObject? _TargetObject;
    DependencyProperty? _TargetProperty;

    public CatStringExtension()
    {
    }

    private void TranslationManager_ContextChanged(object? sender, EventArgs e)
    {
        UpdateTargetProperty();
    }

    public CatStringExtension(string stringKey)
    {
        this.StringKey = stringKey;

        // The comparison is case-sensitive, so "true" does not subscribe. The parameterless
        // constructor never subscribes.
        var setting = ConfigurationManager.AppSettings["ShowTranslationStrings"];
        if (setting != null && setting == "True")
        {
            // Subscribe to changes in the translation manager
            TranslationContext.ContextChanged += TranslationManager_ContextChanged;
        }
    }

    [ConstructorArgument("stringKey")]
    public virtual string StringKey { get; set; }

    public virtual string? DesignerFallback { get; set; }
    public object[]? FormatParameters
    {
        get => _FormatParameters;
        // A value set before ProvideValue runs is only stored, because no target is known yet.
        set
        {
            _FormatParameters = value;

            UpdateTargetProperty();
        }
    }

    public object? FormatParameter1
    {
        get => _FormatParameter1;
        set
        {

            _FormatParameter1 = value;

            UpdateTargetProperty();
        }
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        if (serviceProvider != null)
        {
            var target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;

            if (target != null)
            {
                _TargetObject = target.TargetObject as DependencyObject;

                _TargetProperty = target.TargetProperty as DependencyProperty;
            }
        }

        return GetValue();
    }

    // Allow inheriting classes to further adjust the translation
    protected virtual string GetTranslation()
    {
        return UITranslator.GetString(StringKey);
    }

    private string GetValue()
    {
        var translation = GetTranslation();

        // A whitespace-only translation is treated the same as a missing one.
        if (string.IsNullOrWhiteSpace(translation))
        {
            if (WpfDesignerUtilities.IsInDesignMode())
            {
                if (!string.IsNullOrWhiteSpace(DesignerFallback))
                {
                    return DesignerFallback;
                }
                else
                {
                    // return key on design time only
                    return StringKey;
                }
            }
            else
            {
                // zzz = missing translation prefix
                return "zzz" + StringKey;
            }
        }

        // FormatParameters takes precedence when both are set. For example, the translation "{0}
        // of {1}" with [3, 5] gives "3 of 5", formatted with the current culture.
        if (FormatParameters != null)
        {
            return string.Format(CultureInfo.CurrentCulture, translation, FormatParameters);
        }

        if (FormatParameter1 != null)
        {
            // Passed as a single format argument, so only {0} in the translation can be filled.
            return string.Format(CultureInfo.CurrentCulture, translation, FormatParameter1);
        }

        return translation;
    }

    private void UpdateTargetProperty()
    {
        if (_TargetObject != null && _TargetProperty != null)
        {
            // Writes a local value on the target, replacing whatever value it had before.
            _TargetObject.SetValue(_TargetProperty, GetValue());
        }
    }
}

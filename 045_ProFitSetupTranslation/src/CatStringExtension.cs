/*
 * Supplies translated strings to XAML. ProvideValue records the target object and dependency
 * property, looks the key up through InstallerTranslator and applies optional formatting. Whenever
 * a format parameter is set or the translation context raises its change event, the string is
 * rebuilt and written straight into the recorded property. This lets the shown text follow the
 * current language without rebinding.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;

namespace ProFit.Setup.Translation;

[MarkupExtensionReturnType(typeof(string))]
public class CatStringExtension : MarkupExtension
{
    object[] _FormatParameters;
    object _FormatParameter1;
    object _FormatParameter2;
    DependencyObject _TargetObject;
    DependencyProperty _TargetProperty;

    public CatStringExtension()
    {
    }

    public CatStringExtension(string stringKey)
    {
        StringKey = stringKey;
        // Only this constructor subscribes to context changes; an instance made with the
        // parameterless constructor refreshes only through its format parameter setters.
        ProFit.Framework.Components.TranslationContext.ContextChanged += TranslationManager_ContextChanged;
    }

    void TranslationManager_ContextChanged(object sender, EventArgs e)
    {
        UpdateTargetProperty();
    }

    [ConstructorArgument("stringKey")]
    public string StringKey { get; set; }

    public object[] FormatParameters
    {
        get => _FormatParameters;
        set
        {
            _FormatParameters = value;
            UpdateTargetProperty();
        }
    }

    public object FormatParameter1
    {
        get => _FormatParameter1;
        set
        {
            _FormatParameter1 = value;
            UpdateTargetProperty();
        }
    }

    public object ValueAndNewline
    {
        get => _FormatParameter2;
        set
        {
            _FormatParameter2 = value;
            UpdateTargetProperty();
        }
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        if (serviceProvider is not null)
        {
            if (serviceProvider.GetService(typeof(IProvideValueTarget)) is IProvideValueTarget service)
            {
                // Each is kept only when it is a dependency type; if either is null, later updates
                // do nothing and only the returned value is shown.
                _TargetObject = service.TargetObject as DependencyObject;
                _TargetProperty = service.TargetProperty as DependencyProperty;
            }
        }

        return GetValue();
    }

    string GetValue()
    {
        var translation = InstallerTranslator.GetString(StringKey);
        try
        {
            // Handle null
            if (translation == null)
            {
                // A missing key is shown as the key behind a fixed marker, so untranslated entries
                // stand out on screen.
                translation = "zzz" + StringKey;
            }

            // Then handle format
            if (FormatParameters is not null)
            {
                // The array takes precedence: FormatParameter1 is used only when the array is
                // null, and ValueAndNewline only when both are null.
                translation = string.Format(CultureInfo.CurrentCulture, translation, FormatParameters);
            }
            else if (FormatParameter1 is not null)
            {
                translation = string.Format(CultureInfo.CurrentCulture, translation, FormatParameter1);
            }
            else if (ValueAndNewline is not null)
            {
                // Fills {0} with the value and {1} with a line break, e.g. "Total: {0}{1}" with 5
                // yields "Total: 5" followed by a newline.
                translation = string.Format(CultureInfo.CurrentCulture, translation, ValueAndNewline, Environment.NewLine);
            }
        }
        catch (Exception)
        {
            // A FormatException, such as from placeholders beyond the supplied arguments, ends
            // here, so the UI shows a fixed error text instead of throwing.
            translation = "Translation Error";
        }

        return translation;
    }

    void UpdateTargetProperty()
    {
        // Until ProvideValue has recorded a target, setters and context changes only update the
        // stored values.
        if (_TargetObject is not null && _TargetProperty is not null)
        {
            _TargetObject.SetValue(_TargetProperty, GetValue());
        }
    }
}

/*
 * Swaps the application's merged resource dictionaries for one skin dictionary followed by one
 * base dictionary. LoadResources clears the merged list, adds whatever LoadResourceDictionary
 * returns for the requested skin (with fallbacks), then appends a base dictionary chosen by
 * commonResourcesOnly. LoadResourceDictionary first tries a component URI inside the executing
 * assembly, then a loose XAML file under configPath, and returns null when both fail. The static
 * _currentSkinName makes a repeat call with the same skin name do nothing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using ProFit.Framework.Components;

namespace ProFit.Resources.GlobalResources;

public static class ApplicationResourceManager
{
    /// <summary>
    /// Name from the last LoadResources call; it starts empty, so a first call with an empty skin
    /// name returns at once and loads nothing.
    /// </summary>
    private static string _currentSkinName = string.Empty;

    public static void LoadResources(string skinName, bool commonResourcesOnly = false, string? configPath = null)
    {
        // Only the skin name is compared, so a second call with the same skin but a different
        // commonResourcesOnly or configPath is ignored.
        if (_currentSkinName == skinName)
        {
            return;
        }

        // Recorded before any loading, so if a later step throws, a retry with the same name still
        // returns early.
        _currentSkinName = skinName;

        // Removes every merged dictionary, including any added outside this class.
        System.Windows.Application.Current.Resources.MergedDictionaries.Clear();

        // Falls back to the "Zenrovio" skin, then to an empty dictionary, so the merged list always
        // gets one entry.
        var newDictionary = LoadResourceDictionary(skinName, configPath) ??
                            LoadResourceDictionary("Zenrovio", configPath) ??
                            new ResourceDictionary();

        System.Windows.Application.Current.Resources.MergedDictionaries.Add(newDictionary);

        // The base dictionary is merged after the skin, so for a key defined in both, WPF lookup
        // returns the base dictionary's entry.
        var baseDictionaryUri = commonResourcesOnly
            ? "/ProFit.App;component/Skins/Common.xaml"
            : "/ProFit.App;component/CommonFittingViewResources.xaml";
        var baseResources = System.Windows.Application.LoadComponent(new Uri(baseDictionaryUri, UriKind.Relative)) as ResourceDictionary;
        System.Windows.Application.Current.Resources.MergedDictionaries.Add(baseResources);
    }

    private static ResourceDictionary? LoadResourceDictionary(string name, string? configPath)
    {
        // For an executing assembly named A and the name "Dark", this gives
        // "/A;component/Skins/Dark.xaml".
        var uri = string.Format(CultureInfo.InvariantCulture, "/{0};component/Skins/{1}.xaml", Assembly.GetExecutingAssembly().GetName().Name, name);

        BasicLogManager.GetLogger(typeof(ApplicationResourceManager)).Info($"Loading skin - Application.LoadComponent(\"{uri}\")");

        ResourceDictionary? newDictionary;

        // Any exception is logged and swallowed. A resource that loads but is not a
        // ResourceDictionary returns null here without the file path being tried.
        try
        {
            newDictionary = System.Windows.Application.LoadComponent(new Uri(uri, UriKind.Relative)) as ResourceDictionary;

            return newDictionary;
        }
        catch
        {
            BasicLogManager.GetLogger(typeof(ApplicationResourceManager)).Info($"Application.LoadComponent failed for skin resource URI: {uri}");
        }

        // Skin could not be loaded as a static resource, try to load from config path instead.
        if (!string.IsNullOrEmpty(configPath))
        {
            // With configPath "C:\cfg" and the name "Dark", skinPath is "C:\cfg\Skins\Dark.xaml".
            var skinFile = string.Format(CultureInfo.InvariantCulture, "{0}.xaml", name);
            var skinPath = Path.Combine(configPath, "Skins", skinFile);

            if (File.Exists(skinPath))
            {
                BasicLogManager.GetLogger(typeof(ApplicationResourceManager)).Info($"Loading skin file - {skinPath}");

                // Exceptions from opening or parsing the file are not caught here and propagate to
                // LoadResources.
                using (Stream stream = new FileStream(skinPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    newDictionary = XamlReader.Load(stream) as ResourceDictionary;
                }

                // Null when the file's root is not a ResourceDictionary, which lets the caller
                // move on to its next fallback.
                return newDictionary;
            }
        }

        BasicLogManager.GetLogger(typeof(ApplicationResourceManager)).Info($"Skin not found: {name}");

        return null;
    }
}

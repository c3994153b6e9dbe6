using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ProFit.Setup.Translation;

/// <summary>
/// The installer's strings for one software, target audience and locale, read from the file
/// "&lt;software&gt;.&lt;targetAudience&gt;.&lt;locale&gt;.txt" in the translation folder, one
/// "Key=Text" a line. The application's translator base (ProFit.Framework.Components, App) rests
/// on the application's translation store, which the net48 build of the Setup programs can't
/// reference; the installer's strings are read here instead.
/// </summary>
public class TranslatorInstanceBase<TStringEnum> : IDisposable
{
    readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

    /// <summary>
    /// Resolves the folder relative to this assembly's folder, falling back to "." when that
    /// folder is unknown.
    /// </summary>
    protected static string GetTranslationFileFolder(string subfolder)
    {
        return Path.Combine(
            Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().Location).LocalPath) ?? ".", subfolder);
    }

    /// <summary>
    /// Throws when the file is missing: callers keep their English defaults then.
    /// </summary>
    public TranslatorInstanceBase(string software, string targetAudience, string locale, string translationFileFolder)
    {
        foreach (var line in File.ReadAllLines(Path.Combine(translationFileFolder, $"{software}.{targetAudience}.{locale}.txt")))
        {
            var split = line.IndexOf('=');
            if (split > 0)
            {
                _strings[line.Substring(0, split)] = line.Substring(split + 1);
            }
        }
    }

    /// <summary>
    /// Null for a key the file does not hold.
    /// </summary>
    public string GetString(string stringKey)
    {
        return stringKey != null && _strings.TryGetValue(stringKey, out var text) ? text : null;
    }

    public string GetString(TStringEnum enumKey)
    {
        return GetString(enumKey.ToString());
    }

    public void Dispose()
    {
        _strings.Clear();
    }
}

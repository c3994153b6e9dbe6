using System;

namespace PRINOZO.App.Resources.Main
{
    /// <summary>
    /// The strings of one software for one target audience and locale. A key that the translation
    /// data does not hold comes back unchanged.
    /// </summary>
    public interface ITranslations : IDisposable
    {
        string GetString(string stringKey);
    }
}

using System;
using System.ComponentModel;
using ProFit.Framework.Components;

namespace ProFitUpdater.SystemTray.Translation
{
    /// <summary>
    /// A description that is read from the translated strings under the given key, so that an enum
    /// member is shown in the current language.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private readonly string _resourceKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableDescriptionAttribute" /> class.
        /// </summary>
        /// <param name="resourceKey">The key of the translated string.</param>
        public LocalizableDescriptionAttribute(string resourceKey)
        {
            _resourceKey = resourceKey;
        }

        /// <summary>
        /// Gets the translated description.
        /// </summary>
        public override string Description
        {
            get { return UITranslator.GetString(_resourceKey); }
        }
    }
}

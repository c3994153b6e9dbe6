/*
 * Keeps one application-wide skin: a ResourceDictionary loaded by name, with a shared common
 * dictionary merged in. The skin is installed as the application's resources and merged into a
 * hidden FrameworkElement. Reading CurrentSkinResources before any load loads the configured skin,
 * and LoadSkin can replace the skin at any time. LoadResourceDictionary looks for each dictionary
 * first as compiled XAML in this assembly, then as a loose .xaml file under the configuration
 * folder.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using ProFit.Framework.Components;
using System.IO;
using ProFit.Framework.Configuration;

namespace ProFit.Resources.GlobalResources
{
	/// <summary>
	///     Class to handle loading of the user skin and making it accessible to the various controls.
	/// </summary>
	public static class SkinResources
    {
        #region Constants, Fields

        private static ResourceDictionary _currentSkinResources = null;
        private static string _currentSkinName = string.Empty;

        /// <summary>
        /// This class never places the element in a visual tree; the element only hosts the merged
        /// skin dictionaries for the life of the process.
        /// </summary>
        private static FrameworkElement _skinResourcesOwnerFrameworkElement = new FrameworkElement();
        #endregion

        #region Properties

        /// <summary>
        /// Gets the CurrentSkin resources.
        /// </summary>
        /// <value>
        /// The CurrentSkin resources.
        /// </value>
        public static ResourceDictionary CurrentSkinResources
        {
            get
            {
                if (_currentSkinResources == null)
                {
                    // Lazy first load using the name from UIConfigurationManager.
                    LoadSkin(UIConfigurationManager.SkinName);
                }

                return _currentSkinResources;
            }
            private set { _currentSkinResources = value; }
        }

        /// <summary>
        /// Gets the CurrentSkin skin name.
        /// </summary>
        /// <value>
        /// The CurrentSkin skin name.
        /// </value>
        public static string CurrentSkinName
        {
            get { return _currentSkinName; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Loads the named skin and makes the associated resources available.
        /// </summary>
        /// <param name="name">
        /// The skin name.
        /// </param>
        public static void LoadSkin(string name)
        {
            // The requested name is recorded even when that skin is missing and the fallback or an
            // empty dictionary is used instead.
            _currentSkinName = name;
            ResourceDictionary oldResources = _currentSkinResources;
            // Fallback order: the requested skin, then the built-in default skin, then an empty
            // dictionary. CurrentSkinResources is therefore never null after this line.
            CurrentSkinResources =
                LoadResourceDictionary(name) ??
                LoadResourceDictionary("Zenrovio") ??
                new ResourceDictionary();

            ResourceDictionary commonResources = LoadCommonResources();

            if (commonResources != null)
            {
                // A dictionary's own entries are searched before its merged dictionaries, so a key
                // defined in both the skin and the common set resolves to the skin's value.
                CurrentSkinResources.MergedDictionaries.Add(commonResources);
            }

			//IMPORTANT: The Resource Dictionary used to populate Application.Current Resources can not be removed or 
			//("unloaded") from the Application.  There is no way to remove it, then set it to something else.  Since
			//the Skin Resources are a Superset of the base Application Resources, these resources can be unloaded
			//since they were merged from the CurrentSkinResources to the SkinResourcesOwnerFrameworkElement

			if (System.Windows.Application.Current != null)
			{
				System.Windows.Application.Current.Resources = CurrentSkinResources;
			}

			//Add the Skin Resources to the _skinResourcesOwnerFrameworkElement Element.  This enables data bindings in the Skin
			//Resources (such as _image.Source = "{DynamicResource SomeDependancyProperty}"), to function properly at runtime.
			//We must provide a FrameworkElement to which to attach the resources, because THE RESOURCES CAN NOT BE ATTACHED
			//DIRECTLY TO A FREEZEABLE, such as an Image.
			//See http://msdn.microsoft.com/en-us/library/ms747255(VS.100).aspx for more information.
			_skinResourcesOwnerFrameworkElement.Resources.MergedDictionaries.Add(CurrentSkinResources);
            // The new skin is merged before the old one is removed, so the element holds a skin
            // dictionary throughout the swap. On the first load there is nothing to remove.
            if (oldResources != null)
            {
                _skinResourcesOwnerFrameworkElement.Resources.MergedDictionaries.Remove(oldResources);
            }
		}

        /// <summary>
        /// Loads the common resource dictionary to add to each skin
        /// </summary>
        /// <returns></returns>
        private static ResourceDictionary LoadCommonResources()
        {
            return LoadResourceDictionary("Common");
        }

        /// <summary>
        /// Loads and returns the named resource dictionary.
        /// </summary>
        /// <param name="name">
        /// The resource dictionary name.
        /// </param>
        /// <returns>
        /// A ResourceDictionary instance.
        /// </returns>
        private static ResourceDictionary LoadResourceDictionary(string name)
        {
            // For a skin named "Dark" in an assembly named "Res", this gives
            // "/Res;component/Skins/Dark.xaml".
            string resourcePath = string.Format(CultureInfo.InvariantCulture, "/{0};component/Skins/{1}.xaml", Assembly.GetExecutingAssembly().GetName().Name, name);
            BasicLogManager.GetLogger(typeof (SkinResources)).Info("Loading skin - Application.LoadComponent(\"" + resourcePath + "\")");

            try
            {
                // If the resource loads but is not a ResourceDictionary, this returns null and the
                // file path is never tried.
                return System.Windows.Application.LoadComponent(new Uri(resourcePath, UriKind.Relative)) as ResourceDictionary;
            }
            catch
            {
                // A failed compiled lookup is only logged; the search continues with the loose
                // file.
                BasicLogManager.GetLogger(typeof(SkinResources)).Info("Application.LoadComponent failed for skin resource URI: " + resourcePath);
                
                // Skins will exist in different spots
            }

            string filename = string.Format(CultureInfo.InvariantCulture, "{0}.xaml", name);
            string relativePath = Path.Combine(AppPathManager.ConfigPath, "Skins", filename);
            if (File.Exists(relativePath))
            {
                BasicLogManager.GetLogger(typeof (SkinResources)).Info("Loading skin file - " + relativePath);
                using (Stream resourcesStream = new FileStream(relativePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Parse errors in the loose file are not caught here and reach the caller of
                    // LoadSkin.
                    return XamlReader.Load(resourcesStream) as ResourceDictionary;
                }
            }
            else
            {
                BasicLogManager.GetLogger(typeof (SkinResources)).Info("Skin not found: " + name);
                // Null lets LoadSkin move to its next choice, and makes LoadSkin skip the common
                // merge.
                return null;
            }
            
        }
        #endregion

    }
}

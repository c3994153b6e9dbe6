using System.Drawing;

namespace ProFitUpdater.SystemTray.Properties
{
    /// <summary>
    /// The tray icons, embedded in the program: the normal one, and the one shown while an update is
    /// available.
    /// </summary>
    internal static class Resources
    {
        internal static Icon ProFitUpdater
        {
            get { return LoadIcon("ProFitUpdater.ico"); }
        }

        internal static Icon ProFitUpdaterAvailable
        {
            get { return LoadIcon("ProFitUpdaterAvailable.ico"); }
        }

        private static Icon LoadIcon(string fileName)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("ProFitUpdater.SystemTray.Properties." + fileName))
            {
                return new Icon(stream);
            }
        }
    }
}

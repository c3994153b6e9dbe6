using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.App.Resources.Main
{
    /// <summary>
    /// The keys of the acoustic-option pictures: an earpiece by its name, an earbud earpiece by its name and the earbud's.
    /// </summary>
    public static class AcousticOptionResources
    {
        /// <summary>
        /// Gets the image key of the earpiece (with its earbud where the earpiece is an earbud and one is given).
        /// </summary>
        public static string GetEarpieceImageKey(Earpiece earpiece, Earbud earbud)
        {
            return earpiece == Earpiece.Earbud && earbud != null ? earpiece.Name + earbud.Name : earpiece.Name;
        }
    }
}

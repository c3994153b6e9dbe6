/*
 * Holds the interface namespace string and derives the schema version from its last dot-separated
 * segment.
 */
using System.Globalization;
using System.Linq;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    public static class PiccoloConstants
    {
        public const string Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8";

        /// <summary>
        /// Recomputed on each read: splitting on '.' and parsing the last part "8" with the
        /// invariant culture gives 8.
        /// </summary>
        public static int LpiSchemaVersion => int.Parse(Namespace.Split('.').Last(), CultureInfo.InvariantCulture);
    }
}

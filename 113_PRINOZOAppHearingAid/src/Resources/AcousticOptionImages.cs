using System.IO;
using System.Reflection;

namespace PRINOZO.App.Resources.Images
{
    /// <summary>
    /// The earpiece pictures of the acoustic options, embedded in this assembly under their image keys
    /// (Resources/Earpieces/KEY.png; blank placeholders where no picture was shipped).
    /// </summary>
    public static class AcousticOptionImages
    {
        /// <summary>
        /// Gets the encoded earpiece image of the key, or null where none is embedded.
        /// </summary>
        public static byte[] GetEarpieceImageBytes(string imageKey)
        {
            string path = $"{typeof(AcousticOptionImages).Namespace}.Earpieces.{imageKey}.png";
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
            {
                if (stream == null)
                {
                    return null;
                }

                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }
    }
}

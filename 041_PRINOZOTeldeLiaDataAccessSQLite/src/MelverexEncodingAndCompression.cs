using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	/// <summary>
	/// The encodings of the Melverex exports: deflate-compressed text columns and id lists stored
	/// as comma-separated deltas (the first id, then each id's difference from the one before).
	/// </summary>
	internal static class MelverexEncodingAndCompression
	{
		public static string DecompressBytesUsingDeflateStream(byte[] compressed)
		{
			using (var input = new DeflateStream(new MemoryStream(compressed), CompressionMode.Decompress))
			using (var reader = new StreamReader(input, Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// "5,3,2" gives "5,8,10".
		/// </summary>
		public static string DecodeDeltaIdCommaList(string encoded)
		{
			long id = 0;
			return string.Join(",", encoded.Split(',').Select(delta => (id += long.Parse(delta, NumberStyles.Integer, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture)));
		}
	}
}

/*
 * Row shapes for phrase data read from SQLite, one with metadata, one with the compressed phrase
 * bytes.
 */
using System;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	internal class SQLitePhraseData
	{
		public Int32 PhraseId { get; set; }
		public Int32 PhraseDataSizeInBytes { get; set; }
		public Int32 PhraseIndex { get; set; }
		public Int32 PhraseTypeId { get; set; }
		public String GenerationName { get; set; }
	}

	internal class PhraseDataBytes
	{
		public Int32 PhraseId { get; set; }
		/// <summary>
		/// Runs the deflate decompression again on every read; the text is never cached.
		/// </summary>
		public String PhraseData { get { return MelverexEncodingAndCompression.DecompressBytesUsingDeflateStream(PhraseDataAsByteArray); } }
		public Byte[] PhraseDataAsByteArray { get; set; }
	}
}

/*
 * Holds an action data type's code, format and format extension, copied from the service model or
 * set directly.
 */
using System.Runtime.Versioning;
using ProFit.OfficeSystem.Noah4;

namespace ProFit.OfficeSystem.Noah4Zendavex
{
	[SupportedOSPlatform("windows")]
	internal class Noah4ZendavexDataType : IDataType
	{
		public Noah4ZendavexDataType()
		{
		}

		public Noah4ZendavexDataType(SharedLib.Models.DataType actDataType)
		{
			// A null model leaves all three values at zero.
			if (actDataType != null)
			{
				Code = actDataType.Code;
				Format = actDataType.Format;
				FormatExt = actDataType.FormatExt;
			}
		}

		public short Code { get; set; }
		public short Format { get; set; }
		public short FormatExt { get; set; }
	}
}

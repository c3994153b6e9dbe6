using System;

namespace ProFit.Framework.Utils
{
	/// <summary>
	/// The various types of updates to be found
	/// </summary>
	[Flags]
	public enum UpdateTypes : byte
	{
		/// <summary>
		/// Nothing
		/// </summary>
		None = 0,

		/// <summary>
		/// A tier-level update.
		/// </summary>
		Tier = 0b00000001,

		/// <summary>
		/// A product-level update.
		/// </summary>
		Product = 0b00000010,

		/// <summary>
		/// A firmware-level update.
		/// </summary>
		Firmware = 0b00000100,

		/// <summary>
		/// Product and firmware-level updates
		/// </summary>
		ProductAndFirmware = Product | Firmware,
	}
}

/*
 * Maps a shell code to a product type: ITE, ITC, CIC and Unknown are Custom, while BTE, OTE, RIC
 * and CICStock are Standard. Any other value, such as an undefined number cast to ShellCode,
 * throws ArgumentException naming it through ToString("g").
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
	public static class ShellCodeExtensions
	{
		public static ProductType ToProductType(this ShellCode shellcode)
		{
			switch (shellcode)
			{
				case ShellCode.ITE:
				case ShellCode.ITC:
				case ShellCode.CIC:
				case ShellCode.Unknown:
					return ProductType.Custom;

				case ShellCode.BTE:
				case ShellCode.OTE:
				case ShellCode.RIC:
				case ShellCode.CICStock:
					return ProductType.Standard;

				default:
					throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "ShellCode {0} cannot be converted to a ProductType.", shellcode.ToString("g")));
			}
		}
	}
}

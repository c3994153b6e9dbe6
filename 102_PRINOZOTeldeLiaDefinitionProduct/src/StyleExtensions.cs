/*
 * Reduces a Style to its ShellCode by grouping style variants, then chains through
 * ShellCodeExtensions to reach a ProductType. Styles outside the switch throw ArgumentException
 * before any product type is chosen.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
	public static class StyleExtensions
	{
		public static ShellCode ToShellCode(this Style styleToCovert)
		{
			switch (styleToCovert)
			{
				case Style.Unknown:
					return ShellCode.Unknown;

				case Style.ITE:
				case Style.LowProfile:
					return ShellCode.ITE;

				case Style.ITC:
				case Style.MiniITC:
				case Style.HalfShell:
					return ShellCode.ITC;

				case Style.CIC:
				case Style.IIC:
				case Style.CIC10:
					return ShellCode.CIC;

				case Style.BTE675:
				case Style.BTE312:
				case Style.BTE13:
				case Style.Davinci675:
				case Style.Davinci13:
					return ShellCode.BTE;

				case Style.OTE10:
				case Style.OTE312:
					return ShellCode.OTE;

				case Style.RIC10:
				case Style.RIC312:
				case Style.RIC13:
				case Style.MicroRIC312:
					return ShellCode.RIC;

				case Style.CICStock:
					return ShellCode.CICStock;

				default:
					throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Style {0} cannot be converted to a ShellCode.", styleToCovert.ToString("g")));
			}
		}

		/// <summary>
		/// Two steps in sequence. MicroRIC312 becomes RIC, then Standard; IIC becomes CIC, then
		/// Custom; Style.Unknown becomes ShellCode.Unknown, which counts as Custom.
		/// </summary>
		public static ProductType ToProductType(this Style style)
		{
			return style.ToShellCode().ToProductType();
		}
	}
}

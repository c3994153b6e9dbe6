using System.Text;

using static System.FormattableString;

namespace PRINOZO.Common.Logging
{
	public static class DebugInfo
	{
		/// <summary>
		/// Lists every public non-indexed property as "name : value" with the name right-aligned in 30 columns;
		/// a null instance throws on GetType.
		/// </summary>
		public static string GetAllPropertyValuesAsDebugString(this object instance)
		{
			var t = instance.GetType();
			var sb = new StringBuilder();
			var props = t.GetProperties();
			foreach (var prop in props)
			{
				if (prop.GetIndexParameters().Length > 0) continue;
				// A getter that throws surfaces here and aborts the whole dump.
				var value = prop.GetValue(instance);

				sb.AppendLine(Invariant($"{prop.Name,30} : {value}"));
			}

			return sb.ToString();
		}
	}
}

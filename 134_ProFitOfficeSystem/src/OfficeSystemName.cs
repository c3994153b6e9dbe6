/*
 * Defines the known office-system names as shared static instances of a string enumeration, each
 * wrapping its setting text.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.OfficeSystem
{
	public class OfficeSystemName : StringEnumerationBase<OfficeSystemName>
	{
		public OfficeSystemName(string setting) : base(setting) {}
		
		public static OfficeSystemName Noah4 { get; } = new OfficeSystemName("Noah4");
		public static OfficeSystemName NoahES { get; } = new OfficeSystemName("NoahES");
		public static OfficeSystemName PatientBase { get; } = new OfficeSystemName("PatientBase");
		/// <summary>
		/// Standalone is built from the text "TextFixture", not from its property name.
		/// </summary>
		public static OfficeSystemName Standalone { get; } = new OfficeSystemName("TextFixture");
	}
}

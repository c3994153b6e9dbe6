/*
 * Defines a string-based enumeration of manufacturing states with three predefined instances.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.FittingConfiguration
{
	public class ManufacturingState : StringEnumerationBase<ManufacturingState>
	{
		public ManufacturingState() { }
		public ManufacturingState(string name) : base(name)
		{
		}
		/// <summary>
		/// Each instance's string value comes from nameof, so renaming a property also changes the
		/// string it carries.
		/// </summary>
		public static ManufacturingState UninitializedHybrid { get; } = new ManufacturingState(nameof(UninitializedHybrid));
		public static ManufacturingState BrandedForManufacturing { get; } = new ManufacturingState(nameof(BrandedForManufacturing));
		public static ManufacturingState FinalProgramShipSettings { get; } = new ManufacturingState(nameof(FinalProgramShipSettings));
	}
}

using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// A measurement (real-ear) of one side in a session.
	/// </summary>
	public interface IOfficeSystemMeasurement : IOfficeSystemJsonItem
	{
		OfficeSystemMeasurementSubType SubType { get; }
		Side Side { get; }
	}
}

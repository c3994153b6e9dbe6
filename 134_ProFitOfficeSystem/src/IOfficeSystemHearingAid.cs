using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// The hearing aid selected on one side in a session.
	/// </summary>
	public interface IOfficeSystemHearingAid : IOfficeSystemXmlItem
	{
		OfficeSystemHearingAidSubType SubType { get; }
		Side Side { get; }
		string ProductName { get; set; }
		string SerialNumber { get; set; }
		bool IsSimulation { get; }
	}
}

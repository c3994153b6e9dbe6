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
		string ProductName { get; }
		string SerialNumber { get; }
		bool IsSimulation { get; }
	}
}

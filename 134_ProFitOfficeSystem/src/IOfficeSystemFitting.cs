using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// The fitting of one side in a session.
	/// </summary>
	public interface IOfficeSystemFitting : IOfficeSystemXmlItem
	{
		OfficeSystemFittingSubType SubType { get; }
		Side Side { get; }
		void UpdateSubType(OfficeSystemFittingSubType subType);
	}
}

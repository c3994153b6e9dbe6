namespace ProFit.OfficeSystem
{
	/// <summary>
	/// Additional client information kept as a record of its own.
	/// </summary>
	public interface IOfficeSystemClientInformation : IOfficeSystemJsonItem
	{
		OfficeSystemClientInformationSubType SubType { get; }
	}
}

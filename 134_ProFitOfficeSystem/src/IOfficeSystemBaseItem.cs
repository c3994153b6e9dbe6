using System;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// An office-system entity whose data may have to be fetched from the store first.
	/// </summary>
	public interface IOfficeSystemBaseItem
	{
		DateTime CreateDateUtc { get; }
		bool NeedsFetch { get; }
		void Fetch();
	}
}

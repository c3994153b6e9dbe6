/*
 * Contract for an ordered, indexed collection of office system base items that can also be
 * enumerated and compared. OfficeSystemItems implements it on top of CollectionBase, so indexes
 * start at 0.
 */
using System.Collections;

namespace ProFit.OfficeSystem
{
	public interface IOfficeSystemItems : IOfficeSystemCommon, IEnumerable
	{
		IOfficeSystemBaseItem this[ int index ] { get; set; }
		int Count { get; }
		
		int Add( IOfficeSystemBaseItem item );
        void AddRange( IOfficeSystemBaseItem[] items );
        void Insert( int index, IOfficeSystemBaseItem item );
		void Remove( IOfficeSystemBaseItem item );
        void RemoveAt( int index );
        int IndexOf( IOfficeSystemBaseItem item );
		bool Contains( IOfficeSystemBaseItem item );

        void Clear();
	}// public interface IOfficeSystemItems : IOfficeSystemCommon
}// namespace ProFit.OfficeSystem

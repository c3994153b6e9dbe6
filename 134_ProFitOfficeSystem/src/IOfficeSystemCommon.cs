/*
 * Re-declares Equals, GetHashCode and ToString so they can be called through this interface;
 * StringConverter presents it as text.
 */
using System.ComponentModel;

namespace ProFit.OfficeSystem
{
	[TypeConverter( typeof(StringConverter) )]
	public interface IOfficeSystemCommon
	{
        bool Equals( object obj );
        int GetHashCode();
		string ToString();
	}// public interface IOfficeSystemCommon
}// namespace ProFit.OfficeSystem

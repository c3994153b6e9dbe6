/*
 * Exposes a token's GUID identity, its empty and new flags, and its creation and session dates,
 * plus cloning and attachment to a serialization cache context.
 */
using System;
using System.ComponentModel;

namespace ProFit.OfficeSystem
{
	[TypeConverter( typeof(StringConverter) )]
	public interface IOfficeSystemToken: ICloneable, ISerializationCacheable
    {
        Guid TokenID { get; }
        bool IsEmpty { get; }
		bool IsNew { get; }
        DateTime CreateDate { get; }
        DateTime SessionDate { get; }
    }// public interface IOfficeSystemToken
}// namespace ProFit.OfficeSystem

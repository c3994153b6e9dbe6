/*
 * Gives access to an item's data as versioned JSON: read it or replace it as a typed object, read
 * one property's value, or clear it.
 */
using ProFit.Framework.Components.Json;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// An item whose data is versioned JSON.
	/// </summary>
	public interface IOfficeSystemJsonItem : IOfficeSystemItem
	{
		bool HasData { get; }
		TData GetData<TData>() where TData : VersionedJsonSerializable<TData>, new();
		void UpdateData<TData>(TData updatedData) where TData : VersionedJsonSerializable<TData>, new();
		bool TryGetJsonValue<T>(string targetProperty, out T value);
		void ClearData();
	}
}

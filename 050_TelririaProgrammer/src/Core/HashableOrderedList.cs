/*
 * Keeps a list of UUIDs that is always sorted in UUID.Compare order and recomputes an xxHash32
 * over their concatenated bytes after every change, so the same set of UUIDs gives the same hash
 * whatever order they were added in. For example, adding B then A or A then B both end up as [A,
 * B] with one hash value. An empty list has hash 0, both when built empty and after Clear or
 * removing the last item. Duplicates are kept and each copy goes into the hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Standart.Hash.xxHash;

namespace Telriria.Programmer.Core
{
	/// <summary>
	/// An ordered <see cref="IList{T}"/> implementation that calculates its own hash code on each insertion/removal
	/// of values to the underlying array.
	/// </summary>
	internal class HashableOrderedList<T> : IList<T> where T : UUID 
	{
		uint _listHash = 0;
		List<T> _backingList;

		public T this[int index]
		{
			get => _backingList[index];
			set => Insert(index, value);
		}

		/// <summary>
		/// Reads only while the caller's hash still matches the current one, so an index taken
		/// before any later change throws instead of pointing at a moved item.
		/// </summary>
		public T this[int index, uint hash]
		{ 
			get => hash == _listHash ? _backingList[index] : throw new IndexOutOfRangeException("Invalid hash provided.");
		}

		public int Count => _backingList.Count;
		public bool IsReadOnly => false; //Writing to the list and updating the hash if possible
		
		public uint GetHash() => _listHash;

		public HashableOrderedList(IEnumerable<T> elements)
		{
			_backingList = new List<T>(elements);
			SortAndRebuildHash();
		}

		public HashableOrderedList()
		{
			_backingList = new List<T>();
		}

		private void SortAndRebuildHash()
		{
			if(_backingList.Count==0){
				_listHash = 0;
				return;
			}

			_backingList.Sort(UUID.Compare);
			byte[] uuidArray = _backingList.SelectMany(x => x.ToByteArray()).ToArray();
			uint currHash = xxHash32.ComputeHash(uuidArray, uuidArray.Length);
			_listHash = currHash;
		}

		public void Add(T item)
		{
			_backingList.Add(item);
			SortAndRebuildHash();
		}

		public void Clear()
		{
			_backingList.Clear();
			SortAndRebuildHash();
		}

		public bool Contains(T item) => _backingList.Contains(item);

		public void CopyTo(T[] array, int arrayIndex) => _backingList.CopyTo(array, arrayIndex);

		public IEnumerator<T> GetEnumerator() => _backingList.GetEnumerator();

		public int IndexOf(T item) => _backingList.IndexOf(item);

		/// <summary>
		/// The index is only range-checked by the backing list, because the sort right after
		/// decides the item's final position.
		/// </summary>
		public void Insert(int index, T item)
		{
			_backingList.Insert(index, item);
			SortAndRebuildHash();
		}

		/// <summary>
		/// The hash is rebuilt even when nothing was removed, which leaves it unchanged.
		/// </summary>
		public bool Remove(T item)
		{
			var result = _backingList.Remove(item);
			SortAndRebuildHash();
			return result;
		}

		public void RemoveAt(int index)
		{
			_backingList.RemoveAt(index);
			SortAndRebuildHash();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _backingList.GetEnumerator();
	}
}

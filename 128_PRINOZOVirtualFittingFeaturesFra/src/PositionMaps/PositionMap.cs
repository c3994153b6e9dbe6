/*
 * Maps each position to a position item holding parameter values, keeping both the original order
 * and a dictionary lookup. The items are split into parallel position and item lists and checked
 * for equal value counts. Each is then stored by key and subscribed, so any item change is
 * re-raised as AnyPositionItemChanged with the item as sender. Best-position search is delegated
 * to a builder-configured function, and cloning copies the items while reusing the same positions
 * and identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Framework.PositionMaps
{
	/// <summary>
	/// This object maps model values as parameter values to positions.  
	/// </summary>
	/// <remarks>
	/// For example, for slider positions to noise reduction, they are two parallel lists, where the index of the first item
	/// (item 0) in ParameterValues are both associated with the enum AdaptivityAmount.Maximum.  The second item
	/// (item 1) are both associated with enum AdaptivityAmount.Moderate, and so on.
	/// </remarks>
	public class PositionMap<TPosition> : IPositionMap<TPosition>
	{
		private readonly IReadOnlyDictionary<TPosition, IPositionItem> _positionItemsDictionary;

		public event EventHandler AnyPositionItemChanged;

		public PositionMap(IEnumerable<ParameterIdentifier> parameterIdentifiers, IEnumerable<KeyValuePair<TPosition, IPositionItem>> items)
			: this(parameterIdentifiers, SplitIntoTuple(items))
		{
			// The private constructor only checks items against each other; here the first item's
			// value count must also match the identifier count, e.g. three identifiers require
			// three values per item.
			if (OrderedPositionItems[0].ParameterValues.Count != ParameterIdentifiers.Count)
			{
				throw new ArgumentException("All parameter value lists in all position items must have the same number of elements as the parameter identifiers list", nameof(items));
			}
		}
		/// <summary>
		/// If you're using this constructor, this doesn't allow a parmeter identifier list, which is made optional
		/// only for backwards compatible unit testing with styles. In practice, you should be specifying the 
		/// parameter identifiers too, so all the other properties get generated in the constructor form above.
		/// </summary>
		public PositionMap(IEnumerable<KeyValuePair<TPosition, IPositionItem>> items)
			: this(Enumerable.Empty<ParameterIdentifier>(), SplitIntoTuple(items))
		{
		}

		private PositionMap(IEnumerable<ParameterIdentifier> parameterIdentifiers, Tuple<IReadOnlyList<TPosition>, IReadOnlyList<IPositionItem>> positionMapAsTuple)
		{
			positionMapAsTuple.ThrowIfNull(nameof(positionMapAsTuple));

			// Null identifiers throw; the items-only constructor passes an empty sequence, so this
			// stays non-null there.
			ParameterIdentifiers = parameterIdentifiers.ThrowIfNull(nameof(parameterIdentifiers)).AsReadOnlyList();

			OrderedPositions = positionMapAsTuple.Item1;
			OrderedPositions.ThrowIfNullOrEmpty(nameof(OrderedPositions));

			OrderedPositionItems = positionMapAsTuple.Item2;
			OrderedPositionItems.ThrowIfNullOrEmpty(nameof(OrderedPositionItems));

			// The first item sets the expected value count that every other item must match.
			var numberOfValuesPerItem = OrderedPositionItems[0].ParameterValues.Count;
			var count = OrderedPositions.Count;
			var dictionary = new Dictionary<TPosition, IPositionItem>(count);

			for (var i = 0; i < count; i++)
			{
				var position = OrderedPositions[i];
				var positionItem = OrderedPositionItems[i];
				if (positionItem.ParameterValues.Count != numberOfValuesPerItem)
				{
					throw new ArgumentException("All parameter value lists in all position items must have the same number of elements as the parameter identifiers list", nameof(positionMapAsTuple));
				}

				// Dictionary.Add throws on a duplicate position, so each position key must be
				// unique.
				dictionary.Add(position, positionItem);

				// Subscribing here lets edits to any item surface through AnyPositionItemChanged.
				positionItem.Changed += OnPositionItemChanged;
			}

			_positionItemsDictionary = dictionary;
		}

		protected static Tuple<IReadOnlyList<TPosition>, IReadOnlyList<IPositionItem>> SplitIntoTuple(
			IEnumerable<KeyValuePair<TPosition, IPositionItem>> items
			)
		{
			// A null items argument stays null here, so the following check throws its
			// null-or-empty error under the items name.
			var itemsReadOnly = items?.AsReadOnlyList();
			itemsReadOnly.ThrowIfNullOrEmpty(nameof(items));
			// Keys and values are projected in the same order, so index i in one list matches
			// index i in the other.
			return Tuple.Create(itemsReadOnly.SelectToReadOnlyList(kvp => kvp.Key),
				itemsReadOnly.SelectToReadOnlyList(kvp => kvp.Value));
		}


		private void OnPositionItemChanged(object sender, EventArgs e)
		{
			// Passes the changed item as sender rather than the map, so handlers can tell which
			// item changed.
			AnyPositionItemChanged?.Invoke(sender, EventArgs.Empty);
		}

		/// <inheritdoc/>
		public IReadOnlyList<ParameterIdentifier> ParameterIdentifiers { get; }

		/// <inheritdoc/> 
		public IReadOnlyList<TPosition> OrderedPositions { get; }

		/// <inheritdoc/> 
		public IReadOnlyList<IPositionItem> OrderedPositionItems { get; }

		/// <summary>
		/// Exposes the same list through the read-only interface type.
		/// </summary>
		IReadOnlyList<IReadOnlyPositionItem> IReadOnlyPositionMap<TPosition>.OrderedPositionItems => OrderedPositionItems;

		/// <inheritdoc />
		public TPosition FindBestPositionForValues(IEnumerable<object> parameterValues)
		{
			// Uses the default option, which considers all items regardless of their enabled
			// state.
			return FindBestPositionForValuesCommon(this, parameterValues);
		}

		public static T FindBestPositionForValuesCommon<T>(IPositionMap<T> positionMap, IEnumerable<object> parameterValues, bool restrictToEnabledItems = false)
		{
			// The enabled-filtering option follows restrictToEnabledItems, while the
			// string-matching option is the same for every caller.
			var findBestPositionFunction = new FindBestPositionFunctionBuilder<T>()
				.WithEnabledItemFilteringOption(restrictToEnabledItems ? 
					BestPositionEnabledItemFilteringOption.EnabledPositionsOnly : 
					BestPositionEnabledItemFilteringOption.AllowAllItemsRegardlessOfEnabled)
				.WithStringMatchingOption(BestPositionStringMatchingOption.MatchingStringParameterValuesOnly)
				.Build();
			
			return findBestPositionFunction.FindBestPosition(positionMap, parameterValues);
		}

		/// <inheritdoc />
		public IPositionMap<TPosition> Clone()
		{
			// The clone goes through the private constructor, so value counts are rechecked and it
			// subscribes to the cloned items rather than the originals.
			return new PositionMap<TPosition>(ParameterIdentifiers, CreateClonedPositionItemsTuple());
		}

		protected Tuple<IReadOnlyList<TPosition>, IReadOnlyList<IPositionItem>> CreateClonedPositionItemsTuple()
		{
			// Count comes from the dictionary, which equals the ordered list length because every
			// position was added exactly once.
			var clonedList = new List<IPositionItem>(Count);
			for (var i = 0; i < Count; i++)
			{
				clonedList.Add(OrderedPositionItems[i].Clone());
			}

			// The positions list instance is reused because positions are not cloned; only the
			// items are.
			return Tuple.Create(OrderedPositions, (IReadOnlyList<IPositionItem>) clonedList);
		}

		/// <inheritdoc />
		public int NumberOfValuesPerItem => OrderedPositionItems[0].ParameterValues.Count;

		#region IReadOnlyDictionary<TKey, TValue> implementation

		/// <inheritdoc/>
		public int Count => _positionItemsDictionary.Count;
		/// <inheritdoc/>
		public bool ContainsPosition(TPosition position) => _positionItemsDictionary.ContainsKey(position);

		/// <inheritdoc/>
		public bool TryGetPositionItem(TPosition position, out IPositionItem positionItem)
		{
			return _positionItemsDictionary.TryGetValue(position, out positionItem);
		}

		/// <inheritdoc />
		public bool TryGetPositionItem(TPosition position, out IReadOnlyPositionItem positionItem)
		{
			// Adapts the mutable lookup to the read-only item type, returning null and false when
			// the position is absent.
			if (TryGetPositionItem(position, out IPositionItem item))
			{
				positionItem = item;
				return true;
			}
			positionItem = null;
			return false;
		}

		/// <inheritdoc/>
		public IPositionItem this[TPosition position] => _positionItemsDictionary[position];

		/// <summary>
		/// The read-only indexer reuses the mutable one, so a missing position throws the
		/// dictionary's KeyNotFoundException.
		/// </summary>
		IReadOnlyPositionItem IReadOnlyPositionMap<TPosition>.this[TPosition position] => this[position];

		#endregion
	}
}

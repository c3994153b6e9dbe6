/*
 * Read-only, ordered map from position values to their items, built from key/item pairs.
 * CreateMapFromItems fills a dictionary for lookups and a list that keeps the input order.
 * OrderedPositions, OrderedPositionItems and enumeration follow that list, while Keys and Values
 * come from the dictionary. Each item's Changed event is re-raised as AnyPositionItemChanged.
 * Adjustments call CreateMapFromItems again to replace the contents of an existing map in place.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using ProFit.Framework.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    public class FittingPositionMap<T> : IPositionMap<T>, IStringKeyOverride
    {
        /// <inheritdoc/>
        public event EventHandler? AnyPositionItemChanged;

        /// <summary>
        /// Serves ContainsPosition, the indexer, TryGetPositionItem and Count.
        /// </summary>
        private IReadOnlyDictionary<T, IFittingPositionItem> _positionItemsDictionary;

        /// <summary>
        /// Input order is kept here; the adjustments take Min/Max and stepping neighbours from it.
        /// </summary>
        private IReadOnlyList<T> _orderedPositions;
        private IReadOnlyList<IFittingPositionItem> _orderedPositionItems;

        /// <summary> Ctor</summary>
        public FittingPositionMap(IEnumerable<KeyValuePair<T, IFittingPositionItem>> items, bool translatedStringsProvided = false)
        {
            CreateMapFromItems(items, translatedStringsProvided);
        }

        internal void CreateMapFromItems(IEnumerable<KeyValuePair<T, IFittingPositionItem>> items, bool translatedStringsProvided = false)
        {
            // An empty sequence throws ArgumentNullException just like null does, so a built map
            // always has at least one position.
            if (items == null || !items.Any())
            {
                throw new ArgumentNullException(nameof(items));
            }
            PositionStringAlreadyProvided = translatedStringsProvided;
            var dict = new Dictionary<T, IFittingPositionItem>();
            var list = new List<T>();
            foreach (var item in items)
            {
                // Dictionary.Add throws on a duplicate key, so position values must be unique; the
                // fields below are assigned only after the loop, so a throw leaves the previous
                // contents in place.
                dict.Add(item.Key, item.Value);
                list.Add(item.Key);

                item.Value.Changed += PositionItem_Changed;
            }

            _positionItemsDictionary = new ReadOnlyDictionary<T, IFittingPositionItem>(dict);
            _orderedPositions = list.AsReadOnly();
            // This list is built by looking up each ordered key, so it matches OrderedPositions
            // index for index.
            _orderedPositionItems = _orderedPositions.Select(k => _positionItemsDictionary[k]).AsReadOnlyList();
        }

        /// <summary>
        /// The sender passed on is the changed item, not the map.
        /// </summary>
        private void PositionItem_Changed(object? sender, EventArgs e)
        {
            AnyPositionItemChanged?.Invoke(sender, EventArgs.Empty);
        }

        /// <inheritdoc/>
        public IReadOnlyList<ParameterIdentifier> ParameterIdentifiers => null;

        /// <inheritdoc/>
        public IReadOnlyList<T> OrderedPositions => _orderedPositions;

        /// <inheritdoc/>
        public IReadOnlyList<IPositionItem> OrderedPositionItems => _orderedPositionItems;

        /// <inheritdoc/>
        public T FindBestPositionForValues(IEnumerable<object> parameterValues)
        {
#pragma warning disable CS8603 // Possible null reference return.
            return default(T);
#pragma warning restore CS8603 // Possible null reference return.
        }

        /// <inheritdoc/>
        public IPositionMap<T> Clone()
        {
            return null;
        }

        /// <inheritdoc/>
        public int NumberOfValuesPerItem => 1;

        /// <inheritdoc/>
        public int Count => _positionItemsDictionary.Count;

        /// <inheritdoc/>
        public bool ContainsPosition(T key)
        {
            // The base Position setter relies on this check to reject values that are not in the
            // map.
            return _positionItemsDictionary.ContainsKey(key);
        }

        /// <inheritdoc/>
        public bool TryGetPositionItem(T key, out IPositionItem value)
        {
#pragma warning disable CS8601 // Possible null reference assignment. we check the return value before possibly using this
            // The local has the dictionary's value type so it fits TryGetValue's out parameter; it
            // is then widened to IPositionItem.
            var valueResult = (IFittingPositionItem)null;
            var ret = _positionItemsDictionary.TryGetValue(key, out valueResult);
            value = valueResult;
            return ret;
#pragma warning restore CS8601 // Possible null reference assignment.
        }

        /// <inheritdoc/>
        public IPositionItem this[T key] => _positionItemsDictionary[key];

        /// <inheritdoc/>
        public IEnumerable<T> Keys => _positionItemsDictionary.Keys;
        /// <inheritdoc/>
        public IEnumerable<IPositionItem> Values => _positionItemsDictionary.Values;

        /// <inheritdoc/>
        public IEnumerator<KeyValuePair<T, IPositionItem>> GetEnumerator()
        {
            // Pairs come in list order; Keys and Values follow the dictionary's order instead.
            return _orderedPositions.Select(p => new KeyValuePair<T, IPositionItem>(p, _positionItemsDictionary[p])).GetEnumerator();
        }

        /// <summary>
        /// These explicit interface members forward to the public members above.
        /// </summary>
        IReadOnlyList<IReadOnlyPositionItem> IReadOnlyPositionMap<T>.OrderedPositionItems => OrderedPositionItems;

        IReadOnlyPositionItem IReadOnlyPositionMap<T>.this[T position] => this[position];

        /// <summary>
        /// This does the same lookup as the other overload, but its out value is typed as
        /// IReadOnlyPositionItem.
        /// </summary>
        public bool TryGetPositionItem(T key, out IReadOnlyPositionItem value)
        {
#pragma warning disable CS8601
            var valueResult = (IFittingPositionItem)null;
            var ret = _positionItemsDictionary.TryGetValue(key, out valueResult);
            value = valueResult;
            return ret;
#pragma warning restore CS8601 // Possible null reference assignment.
        }

        /// <inheritdoc />
        public bool PositionStringAlreadyProvided { get; private set; }
    }
}

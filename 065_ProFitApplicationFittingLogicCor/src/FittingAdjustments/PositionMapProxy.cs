/*
 * Wraps a real position map so that callers get proxy position items in place of the real ones.
 * Positions, counts, lookups and change notifications still come from the real map. Initialize
 * must run first. It stores the real map and builds one proxy per real item, in the real map's
 * order, each seeded with the real label key. Lookups by position fetch the real item and then
 * swap in the proxy whose RealPositionItem is that same instance.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    /// <summary>
    /// TPositionItemProxy fixes which proxy class Initialize creates, and the new() constraint lets
    /// it build one proxy per real item.
    /// </summary>
    public class PositionMapProxy<T, TPositionItemProxy> : IPositionMap<T> where TPositionItemProxy : PositionItemProxy, new()
    {
        public IPositionMap<T> RealPositionMap { get; protected set; }

        protected List<PositionItemProxy> PositionItemProxies { get; set; }

        public PositionMapProxy()
        {

        }

        public virtual void Initialize(IPositionMap<T> realPositionMap)
        {
            RealPositionMap = realPositionMap;
            PositionItemProxies = new List<PositionItemProxy>();
            foreach (IPositionItem realPositionItem in RealPositionMap.OrderedPositionItems)
            {
                PositionItemProxy newPosItem = new TPositionItemProxy()
                {
                    LabelStringKey = realPositionItem.LabelStringKey
                };
                newPosItem.Initialize(realPositionItem);
                PositionItemProxies.Add(newPosItem);
            }
        }

        /// <summary>
        /// Subscriptions go straight to the real map. While RealPositionMap is null, add and remove
        /// do nothing, so a handler added before Initialize is never attached.
        /// </summary>
        public virtual event EventHandler AnyPositionItemChanged
        {
            add
            {
                if (RealPositionMap != null)
                {
                    RealPositionMap.AnyPositionItemChanged += value;
                }
            }
            remove
            {
                if (RealPositionMap != null)
                {
                    RealPositionMap.AnyPositionItemChanged -= value;
                }
            }
        }

        public IReadOnlyList<ParameterIdentifier> ParameterIdentifiers => null;

        public virtual IReadOnlyList<T> OrderedPositions => RealPositionMap?.OrderedPositions;

        public virtual IReadOnlyList<IPositionItem> OrderedPositionItems
        {
            get
            {
                // Proxies take priority, and this falls back to the real map's own items only when
                // Initialize has not built the list.
                IReadOnlyList<IPositionItem> localOrderedPositionItemProxies = OriginalOrderedPositionItemProxies;
                return (localOrderedPositionItemProxies != null)
                    ? localOrderedPositionItemProxies
                    : RealPositionMap.OrderedPositionItems;
            }
        }

        public IReadOnlyList<PositionItemProxy> OriginalOrderedPositionItemProxies => PositionItemProxies;

        public T FindBestPositionForValues(IEnumerable<object> parameterValues)
        {
            if (RealPositionMap != null)
            {
                return RealPositionMap.FindBestPositionForValues(parameterValues);
            }
            else
            {
                return default(T);
            }
        }

        public virtual IPositionMap<T> Clone()
        {
            // Always builds this base type and re-runs Initialize on a clone of the real map. The
            // proxies are therefore fresh, and label overrides set after Initialize are not
            // carried over.
            var newPosMap = new PositionMapProxy<T, TPositionItemProxy>();
            newPosMap.Initialize(RealPositionMap?.Clone());
            return newPosMap;
        }

        /// <summary>
        /// These values are fixed and do not reflect the real map.
        /// </summary>
        public virtual int NumberOfValuesPerItem => 1;

        public virtual int Count => RealPositionMap?.Count ?? 0;

        public virtual bool ContainsPosition(T key)
        {
            return RealPositionMap?.ContainsPosition(key) ?? false;
        }

        public virtual bool TryGetPositionItem(T key, out IPositionItem value)
        {
            value = null;

            if (RealPositionMap?.TryGetPositionItem(key, out value) == true)
            {
                value = GetPositionItemProxy(value);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches by reference identity in a linear scan, and returns null when no proxy wraps the
        /// item or before Initialize.
        /// </summary>
        protected PositionItemProxy GetPositionItemProxy(IPositionItem realPositionItem)
        {
            return PositionItemProxies?.FirstOrDefault(prxPI => ReferenceEquals(prxPI.RealPositionItem, realPositionItem));
        }

        public virtual IPositionItem this[T key]
        {
            get
            {
                // Falls back to the real item when no proxy wraps it.
                return GetPositionItemProxy(RealPositionMap?[key]) ?? RealPositionMap?[key];
            }
        }

        IReadOnlyList<IReadOnlyPositionItem> IReadOnlyPositionMap<T>.OrderedPositionItems => OrderedPositionItems;

        IReadOnlyPositionItem IReadOnlyPositionMap<T>.this[T position] => this[position];

        /// <summary>
        /// Routes through the IPositionItem overload so that read-only callers also receive the
        /// proxy.
        /// </summary>
        public bool TryGetPositionItem(T key, out IReadOnlyPositionItem value)
        {
            if (TryGetPositionItem(key, out IPositionItem itemValue))
            {
                value = itemValue;
                return true;
            }

            value = null;
            return false;
        }
    }
}

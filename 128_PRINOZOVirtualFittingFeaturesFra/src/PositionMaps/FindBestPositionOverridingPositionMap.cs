using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

using System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Framework.PositionMaps
{
   /// <summary>
   /// This C# class obfuscates the implementation of a position map. For places where the calculations required to find the best position for a "predictive" position map
   /// are custom, we can use this class to "override the implementation". Generally, it's best if the concept of a "predictive" position map is eliminated, however,
   /// it may be the case that the complexity required simply can't be generically built as a simple strategy without the entire position cycle breaking down. This is so
   /// especially the case for processing the Framework type "Output" parameters.
   /// </summary>
   /// <typeparam name="TPosition"></typeparam>
   /// <seealso cref="PRINOZO.VirtualFitting.Features.Framework.PositionMaps.IPositionMap{TPosition}" />
   public class FindBestPositionOverridingPositionMap<TPosition> : IPositionMap<TPosition>
   {
      private readonly IPositionMap<TPosition> _wrappedPositionMap;
      protected readonly Func<IPositionMap<TPosition>, IEnumerable<object>, TPosition> FindBestPositionForValueFunc;

      public FindBestPositionOverridingPositionMap (IPositionMap<TPosition> wrappedPositionMap,
                                                    Func<IPositionMap<TPosition>, IEnumerable<object>, TPosition> findBestPositionForValueFunc)
      {
         wrappedPositionMap.ThrowIfNull(nameof(wrappedPositionMap));
         findBestPositionForValueFunc.ThrowIfNull(nameof(findBestPositionForValueFunc));

         _wrappedPositionMap = wrappedPositionMap;
         FindBestPositionForValueFunc = findBestPositionForValueFunc;

         // Re-raises the wrapped map's event; the handler is never removed, so the wrapped map
         // keeps this wrapper reachable.
         _wrappedPositionMap.AnyPositionItemChanged += OnWrappedPositionMapAnyPositionItemChanged;
      }

      private void OnWrappedPositionMapAnyPositionItemChanged(object sender, EventArgs eventArgs)
      {
         // The original sender is passed on, so subscribers see the wrapped map rather than this
         // wrapper.
         AnyPositionItemChanged?.Invoke(sender, eventArgs);
      }

      public int Count => _wrappedPositionMap.Count;
      public IReadOnlyList<ParameterIdentifier> ParameterIdentifiers => _wrappedPositionMap.ParameterIdentifiers;
      public bool ContainsPosition(TPosition position) => _wrappedPositionMap.ContainsPosition(position);
      public bool TryGetPositionItem(TPosition position, out IPositionItem positionItem) => _wrappedPositionMap.TryGetPositionItem(position, out positionItem);
      public bool TryGetPositionItem(TPosition position, out IReadOnlyPositionItem positionItem) => _wrappedPositionMap.TryGetPositionItem(position, out positionItem);

      public IPositionItem this[TPosition position] => _wrappedPositionMap[position];
      /// <summary>
      /// Explicit interface members route through the public ones so both views return the same
      /// items.
      /// </summary>
      IReadOnlyPositionItem IReadOnlyPositionMap<TPosition>.this[TPosition position] => this[position];
      public event EventHandler AnyPositionItemChanged;
      public IReadOnlyList<TPosition> OrderedPositions => _wrappedPositionMap.OrderedPositions;
      public IReadOnlyList<IPositionItem> OrderedPositionItems => _wrappedPositionMap.OrderedPositionItems;
      IReadOnlyList<IReadOnlyPositionItem> IReadOnlyPositionMap<TPosition>.OrderedPositionItems => OrderedPositionItems;
      /// <summary>
      /// Passes this wrapper rather than the wrapped map, so the function sees positions through
      /// this object.
      /// </summary>
      public TPosition FindBestPositionForValues(IEnumerable<object> parameterValues) => FindBestPositionForValueFunc(this, parameterValues);

      public virtual IPositionMap<TPosition> Clone()
      {
         // The clone wraps a clone of the inner map but shares the same function.
         return new FindBestPositionOverridingPositionMap<TPosition>(_wrappedPositionMap.Clone(), FindBestPositionForValueFunc);
      }

      public int NumberOfValuesPerItem => _wrappedPositionMap.NumberOfValuesPerItem;
   }
}

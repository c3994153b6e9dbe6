/*
 * Tracks one GATT service in the ATT table as a handle range, with its characteristic nodes kept
 * sorted by definition handle. UpdateCharacteristicsIfNeeded merges newly found characteristics
 * and marks the node stale. It also trims each one's end handle to just before the next
 * characteristic or the service end. The next read of Value then rebuilds a GATTService from the
 * current handles, UUID and characteristic values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.Communication;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    public class ServiceNode : ATTTableNode<IGATTService>
    {
        #region Private Fields
        private IGATTService _cachedService;

        #endregion
        #region Public Properties
        public bool AllCharacteristicsFound { get; private set; }

        public override IGATTService Value
        {
            get
            {
                // Stale is cleared before rebuilding. The new service lists characteristics in
                // ascending definition-handle order, since SortedList yields values by key.
                if ((!Stale) && (_cachedService != null))
                {
                    return _cachedService;
                }
                else
                {
                    Stale = false;
                    return _cachedService = new GATTService(StartHandle, EndHandle, Uuid,
                                                            Characteristics.Values.Select((CharacteristicNode ch) => ch.Value).ToList());
                }
            }
        }

        public SortedList<UInt16, CharacteristicNode> Characteristics { get; } = new SortedList<UInt16, CharacteristicNode>();
        #endregion

        #region Ctor
        /// <summary>
        /// Copies only the handles and UUID; the service's characteristics are not imported.
        /// Nothing is cached yet, so the first read of Value builds a fresh service.
        /// </summary>
        public ServiceNode(IGATTService service)
        {
            StartHandle = service.StartHandle;
            EndHandle = service.EndHandle;
            Uuid = service.Uuid;
        }
        #endregion

        #region Public Methods

        public override int CompareTo(ATTTableNode<IGATTService> other)
        {
            // Subtracting two UInt16 start handles as ints cannot overflow and gives the sign that
            // ordering needs. Reading Value may rebuild a stale node.
            return this.Value.StartHandle - other.Value.StartHandle;
        }

        public override bool Equals(ATTTableNode<IGATTService> other)
        {
            return CompareTo(other) == 0 ? true : false;
        }

        public void UpdateCharacteristicsIfNeeded(IList<IGATTCharacteristic> characteristics, bool isAllCharacteristics, bool forceClear = false)
        {
            // A null or empty list returns at once, before forceClear or the stale flag take
            // effect.
            if ((characteristics?.Count ?? 0) < 1)
            {
                return;
            }
            if (forceClear)
            {
                Characteristics.Clear();
                AllCharacteristicsFound = false;
            }
            Stale = true;
            if (isAllCharacteristics)
            {
                AllCharacteristicsFound = true;
            }
            var enumerator = characteristics.GetEnumerator();
            if (!enumerator.MoveNext())
            {
                return;
            }
            // Each pass peeks one item ahead to get the next characteristic, so end handles follow
            // list order. The loop ends when Current yields null.
            while (enumerator.Current != null)
            {
                IGATTCharacteristic eachChar = enumerator.Current;
                // Seek forward one
                IGATTCharacteristic afterEach = null;
                if (enumerator.MoveNext())
                {
                    afterEach = enumerator.Current;
                }

                // Example: with service end 0x20 and characteristics at 0x10 and 0x15, the ends
                // become 0x14 and 0x20.
                var realizedEnd = EndHandle;
                if (afterEach != null)
                {
                    realizedEnd = (UInt16)(afterEach.DefinitionHandle - 1);
                }
                CharacteristicNode existing;
                if (Characteristics.TryGetValue(eachChar.DefinitionHandle, out existing))
                {
                    // A known characteristic is only shrunk, never grown. One ending at 0x20 with
                    // the next at 0x18 gets end 0x17.
                    if (existing.EndHandle > (afterEach?.DefinitionHandle ?? EndHandle) - 1)
                    {
                        existing.UpdateEndHandle(realizedEnd);
                    }
                }
                else
                {
                    Characteristics.Add(eachChar.DefinitionHandle, new CharacteristicNode(eachChar, this, eachChar.Descriptors.ToList(), realizedEnd));
                    // Update previous characteristics end handle
                    var prevChar = Characteristics.Where((i) => i.Key < eachChar.DefinitionHandle).LastOrDefault().Value;
                    // The nearest lower key is the new node's predecessor. If it reached into the
                    // new range it is cut back: 0x10 ending at 0x20 becomes 0x10 to 0x17 when 0x18
                    // is added. With no predecessor the value is 0, which skips the update.
                    if ((prevChar?.EndHandle ?? 0) > (eachChar.DefinitionHandle - 1))
                    {
                        prevChar.UpdateEndHandle((UInt16)(eachChar.DefinitionHandle - 1));
                    }
                }
            }
        }
        #endregion
    }
}

/*
 * Keeps a GATT characteristic's handles, parent service and descriptors as a node in the attribute
 * table, and builds a GATTCharacteristic from them on demand. The built object is cached and
 * rebuilt only after a member sets the base class's Stale flag. Every change therefore has to go
 * through those members for Value to reflect it. Nodes are ordered and compared by the
 * characteristic's definition handle.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using Serilog.Extensions.Logging;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    public class CharacteristicNode : ATTTableNode<IGATTCharacteristic>
    {
        #region Fields

        /// <summary>
        /// Last object built by Value, reused until Stale is set again.
        /// </summary>
        private IGATTCharacteristic _cachedChar;
        private ushort _valueHandle;

        #endregion

        #region Propereties

        public override IGATTCharacteristic Value
        {
            get
            {
                if (!Stale && _cachedChar != null)
                    return _cachedChar;

                // Stale is cleared before the new object is built and stored.
                Stale = false;
                return _cachedChar = new GATTCharacteristic(StartHandle,
                                                            ValueHandle,
                                                            Uuid,
                                                            PropertiesRaw,
                                                            PropertiesParsed,
                                                            Descriptors.Values.ToList());
            }
        }
        public ServiceNode ParentService { get; protected set; }
        public byte PropertiesRaw { get; protected set; }
        public IReadOnlyCollection<CharPropFlags> PropertiesParsed { get; }
        public ushort ValueHandle
        {
            get => _valueHandle;
            // Marks the node stale only when the handle actually changes, so setting the same
            // value keeps the cache.
            protected set
            {
                if (_valueHandle != value)
                {
                    Stale        = true;
                    _valueHandle = value;
                }
            }
        }
        /// <summary>
        /// Editing this list directly does not set Stale, so a cached Value keeps the old
        /// descriptors; AddDescriptor does set it.
        /// </summary>
        public SortedList<ushort, IGATTDescriptor> Descriptors { get; } = new SortedList<ushort, IGATTDescriptor>();
        /// <summary>
        /// Descriptors are added all at once by one discovery of the characteristic's handle range,
        /// so any descriptor held means that discovery has run.
        /// </summary>
        public bool AllDescriptorsFound => Descriptors.Count > 0;

        #endregion

        /// <summary>
        /// A missing endHandle is stored as 0. Two descriptors with the same handle make
        /// SortedList.Add throw ArgumentException.
        /// </summary>
        public CharacteristicNode(IGATTCharacteristic characteristic,
                                ServiceNode         parentService = null,
                                ICollection<IGATTDescriptor> descriptors = null,
                                ushort?             endHandle     = null)
        {
            StartHandle   = characteristic.DefinitionHandle;
            EndHandle     = endHandle ?? 0;
            ValueHandle   = characteristic.ValueHandle;
            ParentService = parentService;
            Uuid          = characteristic.Uuid;
            if (descriptors != null)
            {
                foreach (var desc in descriptors)
                {
                    Descriptors.Add(desc.Handle, desc);
                }
            }

            PropertiesRaw    = characteristic.PropertiesRaw;
            PropertiesParsed = characteristic.PropertiesParsed;

        }

        /// <summary>
        /// Uses the indexer, so a descriptor with an existing handle replaces the earlier one
        /// instead of throwing.
        /// </summary>
        public void AddDescriptor(IGATTDescriptor descriptor)
        {
            Stale = true;
            Descriptors[descriptor.Handle] = descriptor;
        }

        public void UpdateParentService(ServiceNode parent)
        {
            Stale         = true;
            ParentService = parent;
        }

        public void UpdateEndHandle(ushort endHandle)
        {
            EndHandle = endHandle;
            Stale     = true;
        }

        /// <summary>
        /// Both 16-bit handles are promoted to int before subtracting, so the result cannot
        /// overflow. For example, 3 against 10 gives -7. Going through Value may rebuild either
        /// node's cache.
        /// </summary>
        public override int CompareTo(ATTTableNode<IGATTCharacteristic> other)
        {
            return Value.DefinitionHandle - other.Value.DefinitionHandle;
        }

        /// <summary>
        /// Two nodes are equal when their definition handles match; the other fields are not
        /// compared.
        /// </summary>
        public override bool Equals(ATTTableNode<IGATTCharacteristic> other)
        {
            return CompareTo(other) == 0;
        }
    }
}

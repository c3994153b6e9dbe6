/*
 * Gives services and characteristics a handle range and a map of children keyed by UUID, which
 * fills one child at a time while discovery runs. A child whose end handle reaches the parent's
 * end, or falls one short of it, sets a completion flag that is never cleared. Callers can also
 * set that flag directly.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Gatt
{
    internal abstract class BleAttributeWithDescendents<TDescendent> : BleAttribute, IHasUuid, IHasEndHandle, IHasBleAttributeDescendants<TDescendent>
        where TDescendent : IBleAttribute, IHasUuid, IHasEndHandle
    {
        /// <summary>
        /// Keyed by the child's UUID, so a second child with the same UUID replaces the first.
        /// </summary>
        protected readonly Dictionary<Uuid, TDescendent> _descendents = new Dictionary<Uuid, TDescendent>();

        private bool _isDescendentDiscoveryComplete;

        protected BleAttributeWithDescendents(int handle, int endHandle, Uuid attributeUuid, Uuid attributeType)
            : base(handle, attributeType)
        {
            this.Uuid = attributeUuid.ThrowIfNull(nameof(attributeUuid));
            this.EndHandle = endHandle;
        }

        public Uuid Uuid { get; }
        public int EndHandle { get; }

        public void AddOrUpdateDescendant(TDescendent descendant)
        {
            _descendents[descendant.Uuid] = descendant;
            // Example: a parent ending at 0x20 treats a child ending at 0x1F or at 0x20 as its
            // last child.
            if (descendant.EndHandle == this.EndHandle || descendant.EndHandle == this.EndHandle - 1)
            {
                MarkAttributeDescendentDiscoveryAsComplete();
            }
        }

        public void MarkAttributeDescendentDiscoveryAsComplete() => _isDescendentDiscoveryComplete = true;
        public bool GetIsAttributeDescendentDiscoveryComplete() => _isDescendentDiscoveryComplete;
    }
}

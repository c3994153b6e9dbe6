using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// Time-stamp definition whose validity is also tracked by one MDA bit. The element is always
    /// created writable, since the base constructor gets false for read-only.
    /// </summary>
    public class DateTimeMdaElementDefinition : DateTimeElementDefinition, IMdaElementDefinition
    {
        #region Private Fields

        /// <summary>
        /// Filled on first read of FirmwareElementKeys and kept for later reads.
        /// </summary>
        private List<ElementKey> _firmwareElementKeys;

        #endregion

        #region Constructors

        /// <summary>
        /// Primary constructor for a DateTimeMdaElementDefinition.
        /// </summary>
        /// <param name="contextIndex">The index of the parameter's multiset.</param>
        /// <param name="groupIndex">The group index of the parameter.</param>
        /// <param name="parameterIndex">The parameter index.</param>
        /// <param name="elementIndex">The element index. Used for embedded parameters.</param>
        /// <param name="bitIndex">The MDA bit index for storing the time-stamp validity.</param>
        public DateTimeMdaElementDefinition(int contextIndex, int groupIndex, int parameterIndex, int elementIndex, int bitIndex)
            : base(contextIndex, groupIndex, parameterIndex, elementIndex, false)
        {
            BitIndex = bitIndex;
        }

        #endregion

        /// <inheritdoc />
        public int BitIndex { get; }

        /// <summary>
        /// List of firmware parameter element keys having MDA bit index to which time-stamp is mapped.
        /// </summary>
        public IReadOnlyList<ElementKey> FirmwareElementKeys => _firmwareElementKeys ?? (_firmwareElementKeys = this.CreateFirmwareElements());
    }
}

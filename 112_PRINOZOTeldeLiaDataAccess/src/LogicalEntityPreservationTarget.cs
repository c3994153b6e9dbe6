/*
 * Describes a nested scope of logical parameter data: a context, optionally narrowed to a group,
 * then a parameter, then a range of elements. The constructor requires each level to have the one
 * above it, checks every ID against bounds 0 and 65535, and checks an element count against 1 and
 * 65535. The three Preserve flags tell which whole level a target covers. The factory methods only
 * forward to the constructor, and equality and hashing use all five values.
 */
using System;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// Targets a portion of logical parameter data which should be preserved when loading parameters or changing firmware
    /// </summary>
    public class LogicalEntityPreservationTarget : IEquatable<LogicalEntityPreservationTarget>
    {
        #region Properties

        /// <summary>
        /// At most one of the three flags is true, since each excludes the broader levels. A target
        /// with an element index has all three false and denotes an element range.
        /// </summary>
        public bool PreserveEntireContext => !GroupId.HasValue;
        public bool PreserveEntireGroup => !ParameterId.HasValue && !PreserveEntireContext;
        public bool PreserveEntireParameter => !ElementIndex.HasValue && !PreserveEntireGroup && !PreserveEntireContext;

        public int ContextId { get; }

        public int? GroupId { get; }
        public int? ParameterId { get; }
        public int? ElementIndex { get; }
        /// <summary>
        /// After construction this is 1 or more whenever ElementIndex is set, and null whenever it
        /// is not.
        /// </summary>
        public int? ElementCount { get; }

        #endregion

        public LogicalEntityPreservationTarget(int contextId, int? groupId = null, int? parameterId = null, int? elementIndex = null, int? elementCount = null)
        {
            // The bounds check runs first, so an out-of-range context ID throws before any
            // combination check.
            ContextId = contextId.ThrowIfOutOfBounds(nameof(contextId), 0, 65535);
            GroupId = groupId?.ThrowIfOutOfBounds(nameof(groupId), 0, 65535);
            // Checks the raw arguments, because ParameterId, ElementIndex and ElementCount are not
            // assigned yet.
            if (GroupId == null)
            {
                // preserve all parameters means there was no group ID
                if (parameterId != null || elementIndex != null || elementCount != null)
                {
                    throw new ArgumentException("Cannot preserve specific parameters of all groups in a context.");
                }
            }

            // A level is range-checked only after its parent is known to be present, so a
            // parameter ID without a group throws the ArgumentException above rather than a bounds
            // error.
            ParameterId = parameterId?.ThrowIfOutOfBounds(nameof(parameterId), 0, 65535);
            if (ParameterId == null)
            {
                // preserve all elements means there was no parameter ID
                if (elementIndex != null || elementCount != null)
                {
                    throw new ArgumentException("Cannot preserve specific element ranges of all parameters in a group.");
                }
            }

            ElementIndex = elementIndex?.ThrowIfOutOfBounds(nameof(elementIndex), 0, 65535);
            // Uses the checked index and the raw count. For example, (5, null) gives count 1,
            // (null, 3) throws, (5, 4) keeps 4 after its bounds check, and (null, null) leaves the
            // count null.
            switch (ElementIndex, elementCount)
            {
                case (not null, null):
                    ElementCount = 1;
                    break;
                case (null, not null):
                    throw new ArgumentException("Cannot preserve a specific subset of elements of a parameter without an element index to start the range.");
                default:
                    // A count of 0 is rejected here, because its lower bound is 1 rather than 0.
                    ElementCount = elementCount?.ThrowIfOutOfBounds(nameof(elementCount), 1, 65535);
                    break;
            }
        }

        #region Equality and hashing

        /// <summary>
        /// The nullable fields compare with lifted equality, so a null GroupId matches only another
        /// null GroupId.
        /// </summary>
        public bool Equals(LogicalEntityPreservationTarget other)
        {
            return ContextId == other.ContextId &&
                   GroupId == other.GroupId &&
                   ParameterId == other.ParameterId &&
                   ElementIndex == other.ElementIndex &&
                   ElementCount == other.ElementCount;
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// Preserve all groups, parameters, and elements of logical entities in a context
        /// </summary>
        public static LogicalEntityPreservationTarget CreatePreserveAllGroupsOfContextTarget(int contextId)
        {
            // The resulting target has PreserveEntireContext true.
            return new LogicalEntityPreservationTarget(contextId, null, null, null, null);
        }

        /// <summary>
        /// Preserve all parameters and elements of logical entities in a group
        /// </summary>
        public static LogicalEntityPreservationTarget CreatePreserveAllParametersOfGroupTarget(
            int contextId,
            int groupId)
        {
            // The resulting target has PreserveEntireGroup true.
            return new LogicalEntityPreservationTarget(contextId, groupId, null, null, null);
        }

        /// <summary>
        /// Preserve all elements of logical entities in a parameter
        /// </summary>
        public static LogicalEntityPreservationTarget CreatePreserveAllElementsOfParameterTarget(
            int contextId,
            int groupId,
            int parameterId)
        {
            // The resulting target has PreserveEntireParameter true.
            return new LogicalEntityPreservationTarget(contextId, groupId, parameterId, null, null);
        }

        /// <summary>
        /// Preserve a specific range of elements within logical group parameters
        /// </summary>
        public static LogicalEntityPreservationTarget CreatePreserveElementRangeOfParameterTarget(
            int contextId,
            int groupId,
            int parameterId,
            int elementIndex,
            int elementCount)
        {
            // The range begins at elementIndex, and an elementCount below 1 throws.
            return new LogicalEntityPreservationTarget(contextId, groupId, parameterId, elementIndex, elementCount);
        }

        #endregion

        /// <summary>
        /// Hashes the same five fields that Equals compares, so equal targets hash equally. A null
        /// nullable hashes as 0, and unchecked lets the multiply-add wrap on overflow instead of
        /// throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 1272801914;
                hashCode = hashCode * -1521134295 + ContextId.GetHashCode();
                hashCode = hashCode * -1521134295 + GroupId.GetHashCode();
                hashCode = hashCode * -1521134295 + ParameterId.GetHashCode();
                hashCode = hashCode * -1521134295 + ElementIndex.GetHashCode();
                hashCode = hashCode * -1521134295 + ElementCount.GetHashCode();
                return hashCode;
            }
        }
    }
}

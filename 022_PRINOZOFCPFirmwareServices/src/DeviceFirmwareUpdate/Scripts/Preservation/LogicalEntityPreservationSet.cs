/*
 * Records which parts of a device's logical parameters are to be preserved and answers lookup
 * queries about them. Whole contexts, groups and parameters are kept as (context, group,
 * parameter) triples with -1 as a wildcard. Partial selections are kept as element ranges keyed by
 * (context, parameter). Queries fall through from broad to narrow: a context selection implies
 * every group in it, and a group selection implies its parameters. A parameter is also treated as
 * whole when one stored range spans all its elements. AddParameterToPreserve can later promote a
 * parameter from ranges to a whole-parameter entry.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.TeldeLia.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
    public class LogicalEntityPreservationSet : ILogicalEntityPreservationSet
    {
        /// <summary>
        /// Wildcard for the group or parameter slot of a triple: (5, -1, -1) selects all of context
        /// 5.
        /// </summary>
        private const int PreserveAll = -1;

        public static ILogicalEntityPreservationSet CreatePreserveAllParametersPreservationSet(ILogicalFirmwareMetadata sourceLogicalFirmwareMetadata)
        {
            // The capacity is the total number of groups across all contexts, since one target is
            // added per group.
            var targets = new List<LogicalEntityPreservationTarget>(sourceLogicalFirmwareMetadata.Contexts.Sum(ctx => ctx.Groups.Count));
            foreach (var context in sourceLogicalFirmwareMetadata.Contexts)
            {
                foreach (var group in context.Groups.Values)
                {
                    targets.Add(LogicalEntityPreservationTarget.CreatePreserveAllParametersOfGroupTarget((int)context.Id, (int)group.Id));
                }
            }
            return new LogicalEntityPreservationSet(targets);
        }

        public LogicalEntityPreservationSet()
            : this(new List<LogicalEntityPreservationTarget>()) { }

        private readonly HashSet<(int, int, int)> _entireEntityPreservationTargets = new HashSet<(int, int, int)>();
        private readonly IDictionary<(int, int), List<ElementRange>> _specificElementsPreservationTargets;

        public LogicalEntityPreservationSet(IReadOnlyCollection<LogicalEntityPreservationTarget> logicalEntityPreservationTargets)
        {
            logicalEntityPreservationTargets.ThrowIfNull(nameof(logicalEntityPreservationTargets));

            // Put the targets for the entire preservation of a device in a separate data structure (a hash set) for faster lookup
            // and separate out the specific parameter element targets by their corresponding parameter into the _specificElementsPreservationTargets
            // data structure (a dictionary where the key is the context-parameter ID pair and the value is the list of element ranges to preserve
            // for that parameter).
            var parameterElementPreservationTargetsCount = logicalEntityPreservationTargets.Count(target => target.ElementIndex != null);
            var specificElementPreservationTargetsByContextParameterPair = new Dictionary<(int, int), List<ElementRange>>(parameterElementPreservationTargetsCount);

            foreach (var target in logicalEntityPreservationTargets)
            {
                // A target counts as whole when it names a whole context or group, or gives
                // neither an element index nor a count. Missing group or parameter IDs become the
                // -1 wildcard, so context 2 with no group or parameter yields (2, -1, -1).
                if (target.PreserveEntireContext || target.PreserveEntireGroup || (target.ElementIndex == null && target.ElementCount == null))
                {
                    _entireEntityPreservationTargets.Add((target.ContextId, target.GroupId ?? PreserveAll, target.ParameterId ?? PreserveAll));
                    continue;
                }
                else if (target.ElementIndex == null || target.ElementCount == null)
                {
                    // Reached when exactly one of index and count is set, because a partial range
                    // needs both.
                    throw new ArgumentException($"Context: {target.ContextId}, Parameter: {target.ParameterId} did not have a non-null element range index or count.");
                }

                // Specific ranges are keyed without the group ID, and ParameterId.Value throws if
                // the parameter ID is null here.
                var contextParameterKey = (target.ContextId, target.ParameterId.Value);

                if (!specificElementPreservationTargetsByContextParameterPair.TryGetValue(contextParameterKey, out var targetElementRanges))
                {
                    specificElementPreservationTargetsByContextParameterPair[contextParameterKey] = targetElementRanges = new List<ElementRange>();
                }

                // Several targets for the same parameter append separate ranges. These are neither
                // merged nor checked for overlap.
                var elementRange = new ElementRange(target.ElementIndex.Value, target.ElementCount.Value);
                targetElementRanges.Add(elementRange);
            }

            _specificElementsPreservationTargets = specificElementPreservationTargetsByContextParameterPair;
        }

        public bool GetIsContextSelectedForPreservation(ILogicalParameterContext context)
        {
            context.ThrowIfNull(nameof(context));
            // Only the exact wildcard triple matches. Group or parameter entries in the same
            // context do not make the context selected.
            return this._entireEntityPreservationTargets.Contains(((int)context.Id, PreserveAll, PreserveAll));
        }

        public bool GetIsGroupSelectedForPreservation(ILogicalParameterContext context, ILogicalParameterGroup group)
        {
            context.ThrowIfNull(nameof(context));
            group.ThrowIfNull(nameof(group));
            return
                GetIsContextSelectedForPreservation(context) ||
                this._entireEntityPreservationTargets.Contains(((int)context.Id, (int)group.Id, PreserveAll));
        }

        /// <summary>
        /// Besides the triple checks, a parameter counts as whole when a single stored range starts
        /// at 0 and has exactly parameter.ElementCount elements. With 8 elements, (0, 8) qualifies,
        /// but (0, 4) plus (4, 4) does not.
        /// </summary>
        public bool GetIsEntireParameterSelectedForPreservation(ILogicalParameterContext context, ILogicalParameter parameter)
        {
            context.ThrowIfNull(nameof(context));
            parameter.ThrowIfNull(nameof(parameter));
            parameter.ParameterGroup.ThrowIfNull($"{nameof(parameter)}");
            return
                GetIsContextSelectedForPreservation(context) ||
                GetIsGroupSelectedForPreservation(context, parameter.ParameterGroup) ||
                this._entireEntityPreservationTargets.Contains(((int)context.Id, (int)parameter.ParameterGroup.Id, (int)parameter.Id)) ||
                (_specificElementsPreservationTargets.TryGetValue(((int)context.Id, (int)parameter.Id), out var preservedElementRanges) &&
                    preservedElementRanges.Any(range => range.Index == 0 && range.Count == parameter.ElementCount));
        }

        public bool TryGetParameterElementRangesSelectedForPreservation(ILogicalParameterContext context, ILogicalParameter parameter, out IReadOnlyCollection<ElementRange> preservedElementRanges)
        {
            context.ThrowIfNull(nameof(context));
            parameter.ThrowIfNull(nameof(parameter));
            parameter.ParameterGroup.ThrowIfNull($"{nameof(parameter)}");
            preservedElementRanges = null;

            if(GetIsEntireParameterSelectedForPreservation(context, parameter))
            {
                // A whole parameter is reported as one range covering all its elements, even if
                // narrower ranges are also stored.
                preservedElementRanges = new List<ElementRange>() { new ElementRange(0, parameter.ElementCount) };
            }
            else if(_specificElementsPreservationTargets.TryGetValue(((int)context.Id, (int)parameter.Id), out var elementRanges))
            {
                // Returns the stored list itself rather than a copy.
                preservedElementRanges = elementRanges;
            }
            else
            {
                return false;
            }

            return true;
        }

        public void AddParameterToPreserve(ILogicalParameterContext context, ILogicalParameter parameter)
        {
            context.ThrowIfNull(nameof(context));
            parameter.ThrowIfNull(nameof(parameter));
            if (GetIsContextSelectedForPreservation(context) ||
                GetIsGroupSelectedForPreservation(context, parameter.ParameterGroup) ||
                this._entireEntityPreservationTargets.Contains(((int)context.Id, (int)parameter.ParameterGroup.Id, (int)parameter.Id)))
            {
                // The parameter is already covered by a context, group or parameter entry, so
                // nothing changes.
                return;
            }

            // Any specific ranges are dropped before the whole-parameter triple is added, so later
            // queries report the full element range.
            _specificElementsPreservationTargets.Remove(((int)context.Id, (int)parameter.Id));
            _entireEntityPreservationTargets.Add(((int)context.Id, (int)parameter.ParameterGroup.Id, (int)parameter.Id));
        }
    }
}

/*
 * Compares a source logical parameter definition's contexts, groups and parameters against a
 * target firmware definition. The constructor indexes every target context, group and parameter by
 * Id, and each public check finds the target entity with the source entity's Id, throwing
 * KeyNotFoundException when it is missing. Equivalence cascades downward: a context checks each of
 * its groups, a group checks each of its parameters, and a parameter needs compatibility plus
 * exact equality of its layout fields. Compatibility is looser: it accepts a target that grew but
 * rejects narrowing changes, and skips most range and bit checks when the target parameter's group
 * is an output group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
    public class LogicalParameterEntityEquivalenceComparator : ILogicalParameterEntityEquivalenceComparator
    {
        private readonly ILogicalFirmwareMetadata _targetDefinition;
        /// <summary>
        /// Used only to decide whether the enumeration-narrowing message is logged in
        /// GetIsParameterDefinitionCompatible; it never changes a result.
        /// </summary>
        private readonly ILogicalParameterInterfaceVersion _sourceLpiVersion;
        private readonly ICategorizedLogger _log;

        /// <summary>
        /// Lookup tables keyed by Id, filled once in the constructor and only read afterwards.
        /// </summary>
        private readonly Dictionary<int, ILogicalParameterContext> _knownTargetDefinitionContexts = new Dictionary<int, ILogicalParameterContext>();
        private readonly Dictionary<int, ILogicalParameterGroup> _knownTargetDefinitionGroups = new Dictionary<int, ILogicalParameterGroup>();
        private readonly Dictionary<int, ILogicalParameter> _knownTargetDefinitionParameters = new Dictionary<int, ILogicalParameter>();

        // ReSharper disable once SuggestBaseTypeForParameter
        public LogicalParameterEntityEquivalenceComparator(ILogicalFirmwareMetadata targetDefinition, ILogicalParameterInterfaceVersion sourceLpiVersion, ICategorizedLogger log)
        {
            _targetDefinition = targetDefinition.ThrowIfNull(nameof(targetDefinition));
            _sourceLpiVersion = sourceLpiVersion.ThrowIfNull(nameof(sourceLpiVersion));
            _log = log.ThrowIfNull(nameof(log));

            foreach(var context in _targetDefinition.Contexts)
            {
                // Dictionary.Add throws ArgumentException if two target contexts share an Id.
                _knownTargetDefinitionContexts.Add(context.Id, context);
                foreach(var group in context.Groups.Values)
                {
                    // A group reachable from several contexts is indexed once, so its parameters
                    // are not added a second time.
                    if (_knownTargetDefinitionGroups.ContainsKey(group.Id)) continue;
                    _knownTargetDefinitionGroups.Add(group.Id, group);
                    foreach (var parameter in group.Parameters.Values)
                    {
                        // A parameter Id that appears in two different groups makes Add throw
                        // here.
                        _knownTargetDefinitionParameters.Add(parameter.Id, parameter);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the target context with the same Id matches in group count,
        /// AfsFile, persistence, and in the Id, Index and equivalence of each group at the same
        /// position.
        /// </summary>
        public bool GetIsContextDefinitionEquivalent(ILogicalParameterContext sourceContext)
        {
            sourceContext.ThrowIfNull(nameof(sourceContext));
            // The variable holds the target context, not a source one; a missing Id is logged as
            // an error and then thrown, never reported as false.
            if (!_knownTargetDefinitionContexts.TryGetValue(sourceContext.Id, out var sourceContextObjRelation))
            {
                _log.Error($"Source context ID {sourceContext.Id} ({sourceContext.Name}) was not found in the target LPI definition {_targetDefinition.LogicalParameterInterfaceVersion}");
                throw new KeyNotFoundException($"A context with ID {sourceContext.Id} was not found in the target LPI definition {_targetDefinition.LogicalParameterInterfaceVersion}");
            }
            // Checking the counts first keeps the positional loop below from reading past the end
            // of the target's groups.
            if (sourceContextObjRelation.Groups.Count != sourceContext.Groups.Count)
            {
                _log.Info($"Source context ID {sourceContext.Id} ({sourceContext.Name}) doesn't have the same number of groups in LPI definition {_targetDefinition.LogicalParameterInterfaceVersion}");
                return false;
            }
            if (sourceContextObjRelation.AfsFile != sourceContext.AfsFile || sourceContextObjRelation.IsPersistent != sourceContext.IsPersistent)
            {
                _log.Info($"Source context ID {sourceContext.Id} ({sourceContext.Name}) has AFS File: {sourceContext.AfsFile}, Persistent: {sourceContext.IsPersistent} and doesn't in LPI definition {_targetDefinition.LogicalParameterInterfaceVersion}");
                return false;
            }
            // Groups are paired by position in each Groups.Values enumeration, so the same groups
            // in a different order fail the Id check even when the sets match.
            for (var i = 0; i < sourceContext.Groups.Count; i++)
            {
                var sourceContextGroup = sourceContext.Groups.Values.ElementAt(i);
                var sourceObjRelationGroup = sourceContextObjRelation.Groups.Values.ElementAt(i);
                if (sourceContextGroup.Id != sourceObjRelationGroup.Id)
                {
                    _log.Info($"Source context ID {sourceContext.Id} ({sourceContext.Name}) does not have the same group ordering in LPI definition {_targetDefinition.LogicalParameterInterfaceVersion}, based on the order of the group IDs.");
                    return false;
                }
                if (sourceContextGroup.Index != sourceObjRelationGroup.Index)
                {
                    _log.Info($"Source context ID {sourceContext.Id} ({sourceContext.Name}) does not have the same group ordering in LPI definition {_targetDefinition.LogicalParameterInterfaceVersion}, based on the order of the group indices.");
                    return false;
                }
                // Looks the group up again by Id in the shared group table rather than using
                // sourceObjRelationGroup, so the result does not depend on which context the group
                // was indexed under.
                if (!GetIsGroupDefinitionEquivalent(sourceContextGroup))
                {
                    _log.Info($"Source group ID {sourceContextGroup.Id} ({sourceContextGroup.Name}) is not equivalent in LPI definition {_targetDefinition.LogicalParameterInterfaceVersion}");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true only when Major and Minor match, parameter keys and parameter indices match
        /// in order, and every parameter is equivalent.
        /// </summary>
        public bool GetIsGroupDefinitionEquivalent(ILogicalParameterGroup sourceGroup)
        {
            sourceGroup.ThrowIfNull(nameof(sourceGroup));
            if (!_knownTargetDefinitionGroups.TryGetValue(sourceGroup.Id, out var sourceObjRelationGroup))
            {
                _log.Error($"Source group ID {sourceGroup.Id} ({sourceGroup.Name}) was not found in the target LPI definition {_targetDefinition.LogicalParameterInterfaceVersion}");
                throw new KeyNotFoundException($"A group with ID {sourceGroup.Id} was not found in the target LPI definition {_targetDefinition.LogicalParameterInterfaceVersion}");
            }
            // Any difference in Major or Minor fails, including a higher target version.
            if (sourceObjRelationGroup.Major != sourceGroup.Major || sourceObjRelationGroup.Minor != sourceGroup.Minor)
            {
                _log.Info($"Source group ID {sourceGroup.Id} ({sourceGroup.Name}) has a different major/minor version the target LPI definition {_targetDefinition.LogicalParameterInterfaceVersion}");
                return false;
            }
            // SequenceEqual compares keys in enumeration order, so a reordered but otherwise
            // identical key set fails here.
            if (!sourceGroup.Parameters.Keys.SequenceEqual(sourceObjRelationGroup.Parameters.Keys))
            {
                _log.Info($"Source group ID {sourceGroup.Id} ({sourceGroup.Name}) does not have the same set and order of parameters in the target LPI definition {_targetDefinition.LogicalParameterInterfaceVersion}");
                return false;
            }

            // This is an additional check to make sure that the group major was incremented whenver parameter indices are changed.
            if (!sourceGroup.Parameters.Values.Select(x => x.Index).SequenceEqual(sourceObjRelationGroup.Parameters.Values.Select(y => y.Index)))
            {
                _log.Warn("Group " + sourceGroup.Name + " has mismatched parameter indices, but has not had its Group Major version incremented.");
                return false;
            }
            // All stops at the first parameter that is not equivalent, so later parameters are not
            // checked or logged.
            return sourceGroup.Parameters.All(prm => GetIsParameterDefinitionEquivalent(prm.Value));
        }

        /// <summary>
        /// Returns false on the first narrowing change it finds, logging the reason, and true if
        /// none is found. Only the type, enumeration and single-to-multi-element checks apply when
        /// the target parameter belongs to an output group.
        /// </summary>
        public bool GetIsParameterDefinitionCompatible(ILogicalParameter sourceParameter)
        {
            sourceParameter.ThrowIfNull(nameof(sourceParameter));
            if (!_knownTargetDefinitionParameters.TryGetValue(sourceParameter.Id, out var sourceObjRelationParameter))
            {
                _log.Error($"Source parameter ID {sourceParameter.Id} ({sourceParameter.Name}) was not found in the target LPI definition {_targetDefinition.LogicalParameterInterfaceVersion}");
                throw new KeyNotFoundException($"A parameter with ID {sourceParameter.Id} was not found in the target LPI definition {_targetDefinition.LogicalParameterInterfaceVersion}");
            }

            // If the decoded types differ, then the two aren't compatible at all!
            if (sourceParameter.DecodedType != sourceObjRelationParameter.DecodedType)
            {
                _log.Info("Parameter " + sourceObjRelationParameter.Name + " had an illegal breaking change of the parameter type and is not compatible with the source definition.");
                return false;
            }

            if (sourceParameter.DecodedType == ParameterType.Enumeration)
            {
                var sourceEnumerationValues = sourceParameter.Properties.GetEnumerationValues();
                var targetEnumerationValues = sourceObjRelationParameter.Properties.GetEnumerationValues();

                // Compatible only when every source enumeration key also exists in the target; the
                // target may add keys, and values are not compared.
                var enumerationLooksCompatible = sourceEnumerationValues.All(kvp => targetEnumerationValues.ContainsKey(kvp.Key));
                // Direction is read from the target parameter's group, not the source group.
                var outputGroup = sourceObjRelationParameter.ParameterGroup.Direction == LogicalParameterGroupDirection.Output;

                if (!enumerationLooksCompatible && !outputGroup)
                {
                    // The parameter is rejected either way; the message is logged only when both
                    // versions are in the same family and the target is the same or newer.
                    if (_targetDefinition.LogicalParameterInterfaceVersion.AreLpiVersionsTheSameFamily(_sourceLpiVersion) && _targetDefinition.LogicalParameterInterfaceVersion.CompareTo(_sourceLpiVersion) >= 0)
                    {
                        _log.Info("Parameter " + sourceObjRelationParameter.Name + "'s value is an enumeration with an illegal breaking change. It does not contain all the source enumeration definition values.");
                    }
                    return false;
                }

                if (!enumerationLooksCompatible && outputGroup)
                {
                    var sourceEnumerationId = sourceParameter.Properties.EnumerationId;
                    var targetEnumerationId = sourceObjRelationParameter.Properties.EnumerationId;

                    // For output groups a missing key fails only when both sides use the same
                    // enumeration ID; with different IDs the check falls through to the later
                    // rules.
                    if (sourceEnumerationId == targetEnumerationId)
                    {
                        _log.Info($"Parameter {sourceObjRelationParameter.Name}'s value is an enumeration with an illegal breaking change. Enumeration ID {sourceParameter.Properties.EnumerationId} had items removed from its definition.");
                        return false;
                    }
                }
            }

            // Going from one element to several fails for every direction, but going from several
            // to one is not caught here.
            if (sourceParameter.ElementCount == 1 && sourceObjRelationParameter.ElementCount > 1)
            {
                _log.Info("Parameter " + sourceObjRelationParameter.Name + " has been changed to a multi-element parameter, which is an illegal breaking change.");
                return false;
            }

            if (sourceObjRelationParameter.ParameterGroup.Direction != LogicalParameterGroupDirection.Output)
            {
                // True when the target has fewer fractional bits than the source; it suspends the
                // Max, Min and enumeration-size checks below.
                var fractionalBitCountDecreased = sourceObjRelationParameter.Properties.FractionalBitCount < sourceParameter.Properties.FractionalBitCount;

                // Example: source Max 100 and target Max 50 with equal fractional bit counts fails
                // here; with source 4 and target 2 fractional bits the flag is set and this check
                // is skipped.
                if (!fractionalBitCountDecreased && sourceObjRelationParameter.Properties.Max < sourceParameter.Properties.Max)
                {
                    _log.Info($"Parameter {sourceObjRelationParameter.Name} had an illegal breaking change, its maximum was decreased from {sourceParameter.Properties.Max} to {sourceObjRelationParameter.Properties.Max}");
                    return false;
                }
                if (!fractionalBitCountDecreased && sourceObjRelationParameter.Properties.Min > sourceParameter.Properties.Min)
                {
                    _log.Info($"Parameter {sourceObjRelationParameter.Name} had an illegal breaking change, its minimum was increased from {sourceParameter.Properties.Min} to {sourceObjRelationParameter.Properties.Min}");
                    return false;
                }
                // Fails when exactly one side defines integer bits or exactly one side defines
                // fractional bits, so the following comparison never mixes a defined count with an
                // undefined one.
                if ((sourceObjRelationParameter.Properties.IntegerBitCount == null) != (sourceParameter.Properties.IntegerBitCount == null) || (sourceObjRelationParameter.Properties.FractionalBitCount == null) != (sourceParameter.Properties.FractionalBitCount == null))
                {
                    _log.Info("Parameter " + sourceObjRelationParameter.Name + " cannot have its integer or fraction bitcounts compared for illegal breaking changes.");
                    return false;
                }
                if (sourceObjRelationParameter.Properties.IntegerBitCount < sourceParameter.Properties.IntegerBitCount)
                {
                    _log.Info("Parameter " + sourceObjRelationParameter.Name + " had an illegal breaking change, its integer bit count decreased.");
                    return false;
                }
                // Only a drop to zero sign bits fails; any other change in the sign bit count
                // passes.
                if (sourceObjRelationParameter.Properties.SignBitCount == 0 && sourceParameter.Properties.SignBitCount != 0)
                {
                    _log.Info("Parameter " + sourceObjRelationParameter.Name + " had an illegal breaking change, its sign bit count was changed to zero.");
                    return false;
                }
                if (sourceObjRelationParameter.ElementCount < sourceParameter.ElementCount)
                {
                    _log.Info("Parameter " + sourceObjRelationParameter.Name + " had an illegal breaking change, its element count decreased.");
                    return false;
                }
                // Applies only to enumerations; other types may shrink in size as long as the
                // checks above pass.
                if (sourceParameter.DecodedType == ParameterType.Enumeration && !fractionalBitCountDecreased && sourceObjRelationParameter.Properties.SizeInBits < sourceParameter.Properties.SizeInBits)
                {
                    _log.Info("Parameter " + sourceObjRelationParameter.Name + " had an illegal breaking change, its size in bits decreased.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Stricter than GetIsParameterDefinitionCompatible, which it calls: element count, type,
        /// bit counts, size, Min and enumeration ID must also match exactly. Only the compatibility
        /// call logs; mismatches found here return false silently.
        /// </summary>
        public bool GetIsParameterDefinitionEquivalent(ILogicalParameter sourceParameter)
        {
            sourceParameter.ThrowIfNull(nameof(sourceParameter));
            if (!_knownTargetDefinitionParameters.TryGetValue(sourceParameter.Id, out var sourceObjRelationParameter))
            {
                _log.Error($"Source parameter ID {sourceParameter.Id} ({sourceParameter.Name}) was not found in the target LPI definition {_targetDefinition.LogicalParameterInterfaceVersion}");
                throw new KeyNotFoundException($"A parameter with ID {sourceParameter.Id} was not found in the target LPI definition {_targetDefinition.LogicalParameterInterfaceVersion}");
            }

            // Checking element count and type first returns false without the logging that the
            // compatibility check would produce.
            if (sourceParameter.ElementCount != sourceObjRelationParameter.ElementCount)
            {
                return false;
            }
            if (sourceParameter.DecodedType != sourceObjRelationParameter.DecodedType)
            {
                return false;
            }
            // When GetIsParameterDefinitionCompatible returns false the other terms are not
            // evaluated and the else branch returns false.
            if (GetIsParameterDefinitionCompatible(sourceParameter) && sourceObjRelationParameter.Properties.FractionalBitCount == sourceParameter.Properties.FractionalBitCount
                                                                                  && sourceObjRelationParameter.Properties.IntegerBitCount == sourceParameter.Properties.IntegerBitCount
                                                                                  && sourceObjRelationParameter.Properties.SizeInBits == sourceParameter.Properties.SizeInBits
                                                                                  && sourceObjRelationParameter.Properties.Min == sourceParameter.Properties.Min
                                                                                  && sourceObjRelationParameter.Properties.EnumerationId == sourceParameter.Properties.EnumerationId)
            {
                if (sourceParameter.DecodedType == ParameterType.Enumeration)
                {
                    var sourceEnumerationValues = sourceParameter.Properties.GetEnumerationValues();
                    var targetEnumerationValues = sourceObjRelationParameter.Properties.GetEnumerationValues();

                    // The source entries must match the first Count target entries in order by key
                    // and value, so the target may append items. Example: source {0:A, 1:B} and
                    // target {0:A, 1:B, 2:C} gives true; Max is not compared for enumerations.
                    return sourceEnumerationValues.SequenceEqual(targetEnumerationValues.Take(sourceEnumerationValues.Count));
                }
            }
            else
            {
                return false;
            }
            // Non-enumeration parameters that passed every check above are equivalent only when
            // Max is also equal.
            return sourceObjRelationParameter.Properties.Max == sourceParameter.Properties.Max;
        }
    }
}

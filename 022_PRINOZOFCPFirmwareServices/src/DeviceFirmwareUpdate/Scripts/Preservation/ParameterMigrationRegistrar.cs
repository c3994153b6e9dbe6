using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
    /// <summary>
    /// Identifies what from the source firmware should be preserver in the target firmware image.
    /// To support use in conjunction with the HearingInstrumentApplications Parameter Serialization, the
    /// registrations can optionally log (if a directory is specified on construction) the migration set
    /// entries to a file, which can be visually reviewed, or used in a human review of migration equivalence
    /// set examination
    /// </summary>
    public class ParameterMigrationRegistrar : IParameterMigrationRegistrar
    {
        private readonly ICategorizedLogger _log;
        private readonly IDirectoryService _directoryService;
        private readonly string _migrationSetLogDirectory;
        private readonly string _logFilePrefix;
        private readonly ILogicalParameterDefinitionAndInstantiation _targetFirmwareMetadata;

        private readonly HashSet<ILogicalEntityPreservationCandidate<Common.Parameters.LogicalModel.Entity.ILogicalParameterContext>> _contexts =
            new HashSet<ILogicalEntityPreservationCandidate<Common.Parameters.LogicalModel.Entity.ILogicalParameterContext>>();
        private readonly HashSet<ILogicalParameterGroupPreservationCandidate> _groupInSpecificContext =
            new HashSet<ILogicalParameterGroupPreservationCandidate>();
        private readonly Dictionary<ILogicalParameterPreservationCandidate, List<ElementRange>> _parameterRangesToSave =
            new Dictionary<ILogicalParameterPreservationCandidate, List<ElementRange>>();
        private readonly Dictionary<ElementKey, List<(ElementRange range, object[] value)>> _parameterElementsToUpdate =
            new Dictionary<ElementKey, List<(ElementRange range, object[] value)>>();

        /// <summary>
        /// Creates a new instance targeting the provided firmware meta data object, with optional backing storage of migration registrations to a log-readable file
        /// </summary>
        /// <param name="targetFirmwareMetadata">Metadata for the DFU target firmware</param>
        /// <param name="log">Log for general messaging</param>
        /// <param name="migrationSetLogDirectory">The directory to store human-readable logs of the migration registrations with naming { CurrentDateTime + } "DfuMigrationSet_" + CurrentTimeInTextFormat + ".txt"</param>
        /// <param name="logFilePrefix">An optional prefix to the log file being create (i.e "LogFilePrefix" + {see previous param}. </param>
        /// <param name="directoryService">Optional directory service override. The default Common directory service in the Serialization components will be created if null is passed.</param>
        public ParameterMigrationRegistrar (ILogicalParameterDefinitionAndInstantiation targetFirmwareMetadata, ICategorizedLogger log, string migrationSetLogDirectory = null, string logFilePrefix = null, IDirectoryService directoryService = null)
        {
            _log = log.ThrowIfNull(nameof(log));
            if (string.IsNullOrEmpty(migrationSetLogDirectory) == false)
            {
                _migrationSetLogDirectory = migrationSetLogDirectory;
                _logFilePrefix = logFilePrefix;
                _directoryService = directoryService ?? DirectoryService.Common;
                _targetFirmwareMetadata = targetFirmwareMetadata.ThrowIfNull(nameof(targetFirmwareMetadata));
            }
        }

        /// <summary>
        /// Registers the target context of the source firmware, which will be preserved
        /// </summary>
        /// <param name="context">The parameter context to preserve</param>
        public void RegisterForPreservation (ILogicalEntityPreservationCandidate<Common.Parameters.LogicalModel.Entity.ILogicalParameterContext> context)
        {
            _contexts.Add(context);
        }

        /// <summary>
        /// Registers a target parameter group, which will be preserved from its current Parameter context in the source firmware
        /// </summary>
        /// <param name="group">The parameter group to preserve</param>
        public void RegisterForPreservation (ILogicalParameterGroupPreservationCandidate group)
        {
            _groupInSpecificContext.Add(group);
        }

        /// <summary>
        /// Registers a target parameter, which will be preserved from the current parameter values in the source firmware, and a subset of that parameter's elements.
        /// </summary>
        /// <param name="parameter">The parameter to preserve</param>
        /// <param name="sourceRangesToPreserve">An optional collection of ranges to select from of the source elements. Position 0 of each range corresponds to the first </param>
        public void RegisterForPreservation (ILogicalParameterPreservationCandidate parameter, IReadOnlyCollection<ElementRange> sourceRangesToPreserve = null)
        {
            // Ranges for a parameter whose parent group is already registered are silently
            // ignored, since the whole group is saved anyway. A group registered after its
            // parameters does not remove them from this map.
            parameter.ThrowIfNull(nameof(parameter));
            if (_groupInSpecificContext.Contains(parameter.Ancestor) == false)
            {
                // A null range collection means the whole parameter, e.g. a source parameter of 8
                // elements becomes the single range (index 0, count 8).
                if (sourceRangesToPreserve is null)
                {
                    sourceRangesToPreserve = new List<ElementRange> { new ElementRange(index: 0, count: parameter.SourceDefinition.ElementCount) };
                }
                if (_parameterRangesToSave.TryGetValue(parameter, out var elements) == false)
                {
                    // The first registration stores a copy of the caller's ranges, so later
                    // additions never change the caller's collection. Ranges within this first
                    // collection are not checked against each other.
                    _parameterRangesToSave[parameter] = elements = sourceRangesToPreserve?.ToList();
                }
                else
                {
                    // On a repeated registration every new range is checked against all stored
                    // ranges, and a match throws before any range from this call is added.
                    foreach (var eachSource in sourceRangesToPreserve)
                    {
                        /*   #################
                         *   # eachSource:   #
                         *   # 0   1   2   3 #
                         *   #               #
                         *   # x             #
                         *   #          x    #
                         *   #               #
                         *   #################
                         */
                        if (elements.Any(x =>
                        {
                            // Both ends are exclusive, e.g. index 2 with count 3 ends at 5.
                            var sourceIndex2 = eachSource.Index + eachSource.Count;
                            var xIndex2 = x.Index + x.Count;

                            // Touching ranges do not count as overlapping here, e.g. a stored range
                            // (index 4, count 2) and a new range (index 2, count 2): the new end 4
                            // equals the stored start, so this does not return true.
                            if (eachSource.Index <= x.Index && sourceIndex2 > x.Index)
                            {
                                return true;
                            }
                            // A new range that starts inside a stored range and ends at or before
                            // its end.
                            if (eachSource.Index > x.Index && sourceIndex2 <= xIndex2)
                            {
                                return true;
                            }
                            // Covers a new range that starts inside a stored range and runs past
                            // its end, e.g. stored (0, 4) and new (2, 5).
                            if (eachSource.Index < xIndex2 && sourceIndex2 > x.Index)
                            {
                                return true;
                            }

                            return false;
                        }))
                        {
#pragma warning disable 618
                            _log.Error($"An overlapping range of elements are being registered for preservation for parameter {parameter.SourceContext.Name}::{parameter.SourceDefinition.Name}.");
                            throw new InvalidOperationException($"{parameter.SourceContext.Name}::{parameter.SourceDefinition.Name} had overlapping element ranges selected for preservation, which should never happen.");
#pragma warning restore 618
                        }
                    }
                    // Reached only when no new range matched, so the stored list grows by all
                    // ranges of this call at once.
                    elements.AddRange(sourceRangesToPreserve);
                }
            }
        }

        /// <summary>
        /// Registers an element-wise parameter value for a given parameter element definition in the target firmware image. This value need not be present in the preservation ranges, but
        /// any preservation registration in the same parameter will not have its element indices converted.
        /// </summary>
        /// <param name="targetValueInitialElementKey">The element key for the parameter element in the target firmware (again, not the source firmware.)</param>
        /// <param name="perElementValues">A collection of values, that will be set starting at the element corresponding to the <paramref name="targetValueInitialElementKey"/>, incrementing by 1 for every element (set via the PortService.SetParameter(s) script commands.</param>
        public void RegisterForTargetValueUpdate (in ElementKey targetValueInitialElementKey, IReadOnlyCollection<object> perElementValues)
        {
            perElementValues.ThrowIfNullOrEmpty(nameof(perElementValues));
            // Updates are keyed per parameter with element index -1, so all value ranges for one
            // parameter share a single list whatever element the caller started at.
            var searchKey = new ElementKey(targetValueInitialElementKey.ContextIndex, targetValueInitialElementKey.GroupIndex, targetValueInitialElementKey.ParameterIndex, elementIndex: -1);
            // A default/unset elementIndex is treated as 0, as it has to be positive to be counted in the range (and is more reasonable than arbitrarily using a hardcoded secondary behavior.)
            var initialIndex = targetValueInitialElementKey.ElementIndex < 0 ? 0 : targetValueInitialElementKey.ElementIndex; 
            // For a parameter that already has updates, only the starting element is checked
            // against stored ranges. A new run that starts before a stored range and runs into it
            // is not rejected.
            if (_parameterElementsToUpdate.TryGetValue(searchKey, out var _))
            {
                if (_parameterElementsToUpdate[searchKey].Any(x => x.range.ContainsElementIndex(initialIndex)))
                {
                    throw new InvalidOperationException($"Element key {searchKey} already has element value updates registered for the specified element key(s).");
                }
            }
            else
            {
                // The first update for a parameter creates its list, so the lookup below always
                // finds an entry.
                _parameterElementsToUpdate[searchKey] = new List<(ElementRange range, object[] value)>();
            }
            // Due to key search behavior, the provided key may have an actual element index defined. We must normalize to the initial index with a count.
            var newRange = new ElementRange(index: initialIndex, count: perElementValues.Count);
            // The values are copied to an array, so later changes to the caller's collection do
            // not reach the script.
            _parameterElementsToUpdate[searchKey].Add((range: newRange, perElementValues.ToArray()));
        }

        
        /// <summary>
        /// Constructs the complete script consisting of the parameter context and parameter group preservation and migration registrations, grouped by Dfu Get Script opcode.
        /// </summary>
        /// <param name="factory">Factory to generate command script elements based on the in-edit preservation and migration registrations.</param>
        /// <returns>A dictionary with each Dfu Get Script Opcode mapped to a collection of command script elements to send to the DFU target device.</returns>
        public IDictionary<DfuGetScriptOpcodes, IList<IParameterScriptElement>> GenerateScriptElements (IParameterScriptElementFactory factory)
        {
            // Logging is on only when a directory was given at construction. Only then are the
            // directory service and target metadata set, and both are used below only under this
            // flag.
            var logMigrationSets = !string.IsNullOrEmpty(_migrationSetLogDirectory);
            StringBuilder sb = new StringBuilder();
            List<IParameterScriptElement> scriptElements = new List<IParameterScriptElement>();
            // Context saves are added first, but the returned map is grouped by opcode, so this
            // order holds only among elements sharing an opcode.
            scriptElements.AddRange(factory.CreateSaveContextScriptElements(_contexts.Select(x => (int)x.Id).ToArray()));
            if (logMigrationSets && _directoryService.DirectoryExists(_migrationSetLogDirectory) == false)
            {
                _log.Info($"Attempting to create DFU parameter script migration log directory {_migrationSetLogDirectory}");
                try
                {
                    _directoryService.CreateDirectory(_migrationSetLogDirectory, true);
                }
                catch (Exception e)
                {
#pragma warning disable 618 // Deprecated Logger interfaces
                    _log.Warn("Failed to create the specified directory to log DFU parameter script migration records.", e);
#pragma warning restore 618
                    // A failed directory creation turns off logging for the rest of this call, and
                    // script generation still goes on.
                    logMigrationSets = false;
                }
            }

            if (logMigrationSets)
            {
                sb.AppendLine("Operation, Name, Id, [Index], [Value]");
                foreach (var context in _contexts)
                {
                    sb.AppendLine($"PreserveContext, {context.Name}, {context.Id}, {context.Index}, ");
                }
            }
            // Groups are saved per source context, one save element for all registered groups that
            // share an ancestor id.
            foreach (var groups in _groupInSpecificContext.GroupBy(x => x.Ancestor.Id))
            {
                scriptElements.AddRange(factory.CreateSaveGroupsByIdScriptElement(groups.Key,
                    groups.Select(x => (int)x.Id).ToArray()));
                if (logMigrationSets)
                {
                    foreach (var g in groups)
                    {
                        sb.AppendLine($"PreserveGroupInContext, {g.Ancestor.Name}::{g.Name}, {g.Id}, {g.Index}, ");
                    }
                }
            }

            // With SaveParameters support, parameters whose source and target definitions are
            // identical go through the combined save, and all others are forced to individual
            // save-by-id opcodes.
            if (factory.SupportedScriptCommandCapabilities.Contains(DfuGetScriptCapabilities.SaveParameters) == true)
            {
                CreateSaveParameterScriptOpcodes( _parameterRangesToSave.Where(x => x.Key.AreParameterDefinitionsIdentical), forceUsingIndividualSaveByIdScriptOpcodes: false);
                CreateSaveParameterScriptOpcodes( _parameterRangesToSave.Where(x => x.Key.AreParameterDefinitionsIdentical == false), forceUsingIndividualSaveByIdScriptOpcodes: true);
            }
            else
            {
                // Otherwise, we don't support saving in non-identical parameter conditions, so to the extent possible we should just try to save the data.
                CreateSaveParameterScriptOpcodes(_parameterRangesToSave, forceUsingIndividualSaveByIdScriptOpcodes: false);
            }

            // Local function so it can append to scriptElements and sb and read logMigrationSets
            // as changed above.
            void CreateSaveParameterScriptOpcodes (IEnumerable<KeyValuePair<ILogicalParameterPreservationCandidate, List<ElementRange>>> parametersToSave, bool forceUsingIndividualSaveByIdScriptOpcodes)
            {
                // Each opcode *should* handle subsets of parameters in any given context, if it supports
                // the 4.27+ version of source/target context specification.
                // If it does not (i.e. the FW is older than 4.27,  DfuSaveParametersById will not support different contexts, so the save must be grouped by
                // each constituent context. We compose this into CreateSaveParametersScriptElement
                foreach (var dht in parametersToSave.GroupBy(x => x.Key.SourceContext.Id))
                {
                    var saveSet = new Dictionary<Common.ComponentFramework.Data.ParameterIdentifier, IReadOnlyList<ElementRange>>();
                    foreach (var p in dht)
                    {
                        var paramIdentifier = new Common.ComponentFramework.Data.ParameterIdentifier(p.Key.SourceContext.Name, p.Key.Name);
                        // The identifier is built from context and parameter names, so two
                        // candidates with the same names in one context would overwrite each other
                        // here.
                        saveSet[paramIdentifier] = p.Value;
                        if (logMigrationSets)
                        {
                            sb.AppendLine($"SaveParameterElementRange, {p.Key.SourceContext.Name}::{p.Key.Name}, {p.Key.Id}, {p.Key.Index}, ");
                        }
                    }
                    scriptElements.AddRange(factory.CreateSaveParametersScriptElement(saveSet, !forceUsingIndividualSaveByIdScriptOpcodes));
                }
            }

            Dictionary<ElementKey, object[]> elementUpdateSet = new Dictionary<ElementKey, object[]>();
            foreach (var originalUpdateSet in _parameterElementsToUpdate)
            {
                foreach (var writeValueRange in originalUpdateSet.Value)
                {
                    // Each stored range becomes its own entry keyed by its real start element,
                    // e.g. a range (index 3, count 2) on parameter key (1, 2, 4, -1) becomes key
                    // (1, 2, 4, 3) holding 2 values.
                    var searchKey = new ElementKey(originalUpdateSet.Key.ContextIndex, originalUpdateSet.Key.GroupIndex, originalUpdateSet.Key.ParameterIndex, writeValueRange.range.Index);
                    elementUpdateSet[searchKey] = writeValueRange.value;
                    // Log lines are written only for keys that resolve to a parameter definition
                    // in the target instantiation. Unresolved keys are still sent in the update
                    // set.
                    if (logMigrationSets && ElementDefinitionStorageExtensions.TryGetParameterDefinitionFor(_targetFirmwareMetadata.Instantiation, searchKey, out var paramDef))
                    {
                        // Uses the first context with a matching index, and the name is empty in
                        // the line when none matches.
                        var contextName = _targetFirmwareMetadata.Definition.Contexts.FirstOrDefault(x => x.Index == searchKey.ContextIndex)?.Name;
                        StringBuilder valueSb = new StringBuilder();
                        foreach (var v in writeValueRange.value)
                        {
                            valueSb.Append($"{v} ");
                        }
                        sb.AppendLine($"UpdateParameterElementRange, {contextName}::{paramDef.Name}, {paramDef.Id}, {paramDef.Index}, {valueSb}");
                    }
                }
            }

            // All target value updates go to the factory in one call, after every save element.
            scriptElements.AddRange(factory.CreateUpdateTargetImageParametersScriptElements(elementUpdateSet));

            // Grouping keeps the first-seen order of elements within each opcode.
            var opcodeElementMap = new Dictionary<DfuGetScriptOpcodes, IList<IParameterScriptElement>>();
            foreach (var scriptElement in scriptElements)
            {
                if (opcodeElementMap.TryGetValue(scriptElement.Opcode, out var elementCollection) == false)
                {
                    opcodeElementMap[scriptElement.Opcode] = elementCollection = new List<IParameterScriptElement>();
                }
                elementCollection.Add(scriptElement);
            }

            if (logMigrationSets)
            {
                try
                {
                    // A null prefix adds nothing. The time stamp uses invariant culture with
                    // second resolution, so two calls in the same second make the same file name.
                    var path = _directoryService.CombinePath(_migrationSetLogDirectory, $"{_logFilePrefix + "DfuMigrationSet_" + DateTime.Now.ToString("MM - dd - yy_HH_mm_ss", DateTimeFormatInfo.InvariantInfo) + ".txt"}");
                    // A failure to write the log is only logged, and the script map is still
                    // returned.
                    using (var stream = _directoryService.CreateFile(path))
                    {
                        using (var writer = new StreamWriter(stream))
                        {
                            writer.Write(sb.ToString());
                        }
                    }
                }
                catch (Exception e)
                {
#pragma warning disable 618 // Deprecated Logger interfaces
                    _log.Warn("Failed to create a DFU parameter migration log record in the specified directory.", e);
#pragma warning restore 618
                }
            }
            return opcodeElementMap;
        }

        /// <summary>
        /// Empties the migration registrar
        /// </summary>
        public void ClearMigrationRegistrar ()
        {
            // All four registries are cleared, so the next script starts empty. Construction
            // settings are kept.
            _log.Info("Clearing parameter migration registrar.");
            _contexts.Clear();
            _groupInSpecificContext.Clear();
            _parameterElementsToUpdate.Clear();
            _parameterRangesToSave.Clear();
        }

        /// <summary>
        /// Explicit interface member that passes the in key on to the public method.
        /// </summary>
        void IParameterMigrationRegistrar.RegisterForTargetValueUpdate (in ElementKey targetValueInitialElementKey,
            IReadOnlyCollection<object> perElementValues)
        {
            this.RegisterForTargetValueUpdate(in targetValueInitialElementKey, perElementValues);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
	/// <summary>
	/// Preservation candidate for one parameter group inside a context; it builds a candidate for
	/// each parameter and decides whether the group is copied as one block or left to its
	/// parameters.
	/// </summary>
	public class LogicalParameterGroupPreservationCandidate : LogicalEntityPreservationCandidate<ILogicalParameterGroup>,
		ILogicalParameterGroupPreservationCandidate
	{
		private List<ILogicalParameterPreservationCandidate> _logicalParameterPreservationCandidates;

		public LogicalParameterGroupPreservationCandidate(
			ILogicalParameterGroup sourceDefinition,
			ILogicalEntityPreservationCandidate<ILogicalParameterContext> containingContextPreservationCandidate,
			DigitalInstrumentValues sourceDeviceValues,
			DigitalInstrumentValues targetDeviceSimulatedFactorySettings,
			DigitalInstrumentValues targetFirmwareDefaults,
			ILogicalParameterMigrationContext preservationContext,
			ICategorizedLogger logger,
			ILogicalParameterGroup targetDefinition = null)
			: base(sourceDefinition, preservationContext, sourceDeviceValues, targetDeviceSimulatedFactorySettings,
				targetFirmwareDefaults, logger, targetDefinition)
		{
			Ancestor = containingContextPreservationCandidate.ThrowIfNull(nameof(containingContextPreservationCandidate));
			
			// The group must belong to the containing context's source definition, otherwise the
			// element keys built later would point at the wrong context.
			if(!containingContextPreservationCandidate.SourceDefinition.Groups.ContainsKey(SourceDefinition.Id))
			{
				throw new InvalidOperationException($"The context {containingContextPreservationCandidate.Name} does not contain group {SourceDefinition.Name}");
			}

			// A group inherits whole-entity preservation from its context; the check below can
			// only turn it on, never off.
			CanPreserveEntireEntity = Ancestor.CanPreserveEntireEntity;

			// TargetDefinition should not be referenced while determining values used for construction. Do not replace the two statements below with a call to ComputePreservationSetValuesBasedOnTargetDefinition
			// A group is selected whenever its context is selected, or when the source set
			// selects it on its own.
			IsSelectedForPreservation = Ancestor.IsSelectedForPreservation || SourceLogicalEntityPreservationSet.GetIsGroupSelectedForPreservation(Ancestor.SourceDefinition, SourceDefinition);
			if(TargetDefinition != null)
			{
				var ancestorTargetDefinitionIdentityMatches = Ancestor.TargetDefinition != null &&
				                                              Ancestor.SourceDefinition.Id == Ancestor.TargetDefinition.Id;
				// True only when both contexts are AFS files and the target context has the same
				// id as the source.
				var ancestorContextsSameAfsFile = Ancestor.SourceDefinition.AfsFile && ancestorTargetDefinitionIdentityMatches
					? Ancestor.TargetDefinition.AfsFile
					: false;

				if(!CanPreserveEntireEntity)
				{
					// Whole-group copy also needs the target context to hold a group with this id
					// and the group definitions to be equivalent.
					CanPreserveEntireEntity = ancestorContextsSameAfsFile &&
					                          Ancestor.TargetDefinition?.Groups?.ContainsKey(SourceDefinition.Id) == true &&
					                          ancestorTargetDefinitionIdentityMatches &&
					                          LogicalEntityEquivalenceComparator.GetIsGroupDefinitionEquivalent(
						                          SourceDefinition);
				}
			}

			// Candidates are built here, so registration can run straight after construction.
			PrepareSelfAndDescendantsForMigrationToTarget();
		}

		public override bool CanPreserveEntireEntity { get; }
		public override bool IsSelectedForPreservation { get; }

		public ILogicalEntityPreservationCandidate<ILogicalParameterContext> Ancestor { get; }

		private (ParameterIdentifier, IElementDefinition) GetSourceParameterIdentifierAndDefinitionFor(ILogicalParameter parameter)
		{
			// The key is made of the context index, group index and parameter index, in that
			// order.
			var key = new ElementKey(Ancestor.Index, SourceDefinition.Index, parameter.Index, -1);

			ParameterIdentifier parameterIdentifier = default;
			// A missing identifier or definition is logged and then thrown, which stops preparing
			// the whole group.
			if(!SourceLogicalFirmwareMetadata.Instantiation.TryGetParameterIdentifier(key, out parameterIdentifier))
			{
				Logger.Error($"Could not look up a parameter identifier for element key {key}");
				throw new KeyNotFoundException($"Could not look up a parameter identifier for element key {key}");
			}

			if(!SourceLogicalFirmwareMetadata.Instantiation.TryGetDefinitionFor(parameterIdentifier, out var elementDefinition))
			{
				Logger.Error($"Could not look up an element definition for parameter ID {parameterIdentifier}");
				throw new KeyNotFoundException($"Could not look up an element definition for parameter ID {parameterIdentifier}");
			}

			return (parameterIdentifier, elementDefinition);
		}

		/// <summary>
		/// Builds a candidate for each source parameter and settles whether updating firmware
		/// defaults beats copying the group.
		/// </summary>
		protected override void
			PrepareSelfAndDescendantsForMigrationToTarget()
		{
			_logicalParameterPreservationCandidates = new List<ILogicalParameterPreservationCandidate>(SourceDefinition.Parameters.Count);

			var groupByteCount = SourceDefinition.GetByteCount();
			var migrateByteCount = 0;

			// Check if it's better to copy the whole value or just update the firmware defaults
			PreferUpdatingFirmwareDefaultsToCopyingEntity = true;
			foreach(var eachParameter in SourceDefinition.Parameters.Values)
			{
				ILogicalParameter targetParameterDefinition = null;
				// When the parameter is not in the matching target group, every target group is
				// searched; SingleOrDefault throws if the parameter id appears in more than one of
				// them.
				if(TargetDefinition?.Parameters?.TryGetValue(eachParameter.Id, out targetParameterDefinition) != true)
				{
					// If the parameter isn't used in the group we looked it up from, try fetching the parameter from wherever it's used
					if(PreservationContext.TargetDefinitionGroups
						.SingleOrDefault(
							grp =>
								grp.Value.Parameters.ContainsKey(eachParameter.Id))
						.Value?.Parameters.TryGetValue(eachParameter.Id, out targetParameterDefinition) != true)
					{
						Logger.Info(
							$"Cannot migrate {Ancestor.Name}::{eachParameter.Name}, it doesn't exist in a group in the target definition.");
						// A parameter with no target group gets no candidate, so it is never
						// registered and adds nothing to the byte count.
						continue;
					}
				}

				var sourceParameterDefinition = GetSourceParameterIdentifierAndDefinitionFor(eachParameter).Item2;

				ILogicalParameterPreservationCandidate candidate;
				if(PreservationContext.LogicalEntityPreservationCandidateFactoryOverride != null)
				{
					candidate = PreservationContext.LogicalEntityPreservationCandidateFactoryOverride
						.CreateLogicalParameterPreservationCandidate(sourceParameterDefinition, this,
							SourceDeviceValues, TargetDeviceSimulatedFactorySettings, TargetFirmwareDefaults,
							eachParameter, targetParameterDefinition, PreservationContext, Logger);
				}
				else
				{
					candidate = new LogicalParameterPreservationCandidate(sourceParameterDefinition, this,
						SourceDeviceValues, TargetDeviceSimulatedFactorySettings, TargetFirmwareDefaults, eachParameter,
						targetParameterDefinition, PreservationContext, Logger);
				}

				if(PreferUpdatingFirmwareDefaultsToCopyingEntity)
				{
					// If we're in a different parameter group, or context, we can't just update the firmware defaults
					if(candidate.TargetDefinition?.ParameterGroup?.Id == Id
					   && candidate.TargetContext?.Id == Ancestor.Id
					   && candidate.PreferUpdatingFirmwareDefaultsToCopyingEntity == false)
					{
						var parameterBitCount = candidate.SourceDefinition.GetBitCount();
						// Rounds the parameter's bit count up to whole bytes, e.g. 12 bits gives 1
						// + 1 = 2 bytes and 16 bits gives exactly 2.
						migrateByteCount += parameterBitCount / 8 + (parameterBitCount % 8 != 0 ? 1 : 0);
						// If more than half of the groups bytes are used by parameters that won't have their firmware defaults updated, then preferring to update the firmware default is worse and we shoud copy the whole parameter group instead
						if(migrateByteCount > groupByteCount / 2)
						{
							// Once cleared, the flag stays false for this group, and the check
							// above stops adding up bytes for the remaining parameters.
							PreferUpdatingFirmwareDefaultsToCopyingEntity = false;
						}
					}
				}
				_logicalParameterPreservationCandidates.Add(candidate);
			}
		}

		/// <summary>
		/// Registers the group as one block when allowed and worthwhile, then passes the decision
		/// on to each parameter candidate.
		/// </summary>
		public override void RegisterSelfAndDescendentsForMigration(IParameterMigrationRegistrar migrationRegistrar, bool isAncestorBeingSavedOrCopiedDirectly = false)
		{
			// Guards against registering before any candidates exist.
			if(_logicalParameterPreservationCandidates == null)
			{
				throw new InvalidOperationException(
					$"{nameof(PrepareSelfAndDescendantsForMigrationToTarget)} must be called before registering group {SourceDefinition.Name} for migration.");
			}
			var groupByteCount = SourceDefinition.GetByteCount();


			// Don't migrate this group as a whole if an ancestor is already doing that
			// The group is copied as a whole only when updating firmware defaults isn't preferred and the group is at least 75 bytes
			bool preserveAncestor = isAncestorBeingSavedOrCopiedDirectly;
			if(CanPreserveEntireEntity && !isAncestorBeingSavedOrCopiedDirectly && (!PreferUpdatingFirmwareDefaultsToCopyingEntity && groupByteCount >= 75))
			{
				migrationRegistrar.RegisterForPreservation(this);
				preserveAncestor = true;
			}

			foreach(var eachCandidate in _logicalParameterPreservationCandidates)
			{
				// A child is told its ancestor is preserved only when its target lies in this same
				// group and context; a parameter that moved elsewhere still registers itself.
				var preserveAncestorInCreatedAfsFile = preserveAncestor && (eachCandidate.TargetDefinition?.ParameterGroup?.Id == Id && eachCandidate.TargetContext?.Id == Ancestor.Id);
				eachCandidate.RegisterSelfAndDescendentsForMigration(migrationRegistrar, preserveAncestorInCreatedAfsFile);
			}
		}
	}
}

/*
 * Builds a preservation candidate for one logical parameter context during a device firmware
 * update and decides whether the context is carried over whole or group by group. The constructor
 * settles, only when a target definition is given, whether the whole context can be preserved and
 * is selected, then immediately creates a candidate for each source group and totals the bytes of
 * groups that would not just take firmware defaults. Registration later weighs that total against
 * the context's byte size to decide whether to register the context itself, then tells each group
 * whether the registered context already covers it.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;

public class LogicalParameterContextPreservationCandidate : 
  LogicalEntityPreservationCandidate<ILogicalParameterContext>, 
  ILogicalParameterContextPreservationCandidate, 
  ILogicalParameterEntityInstance
{
  /// <summary>
  /// One child candidate per source group, filled by PrepareSelfAndDescendantsForMigrationToTarget;
  /// it stays null until then, which the registration guard checks.
  /// </summary>
  private List<ILogicalParameterGroupPreservationCandidate> _logicalGroupPreservationCandidates;
  /// <summary>
  /// Sum of the source byte counts of groups that exist in the target and do not prefer updating
  /// firmware defaults; it is rebuilt from zero on each prepare call.
  /// </summary>
  private int _countOfBytesThatDifferFromFirmwareDefaults;

  public LogicalParameterContextPreservationCandidate(
    ILogicalParameterContext sourceDefinition,
    DigitalInstrumentValues sourceDeviceValues,
    DigitalInstrumentValues targetDeviceSimulatedFactorySettings,
    DigitalInstrumentValues targetFirmwareDefaults,
    ILogicalParameterMigrationContext preservationContext,
    ICategorizedLogger logger,
    ILogicalParameterContext targetDefinition = null)
    : base(sourceDefinition, preservationContext, sourceDeviceValues, targetDeviceSimulatedFactorySettings, targetFirmwareDefaults, logger, targetDefinition)
  {
    // Without a target definition neither property is assigned, so both keep their default of
    // false and the context can never register itself.
    if (this.TargetDefinition != null)
    {
      // Whole-context preservation needs both an equivalent definition and the AfsFile flag on the
      // source metadata.
      this.CanPreserveEntireEntity = this.LogicalEntityEquivalenceComparator.GetIsContextDefinitionEquivalent(this.SourceDefinition) && ((ILogicalParameterContextMetadata) this.SourceDefinition).AfsFile;
      this.IsSelectedForPreservation = this.SourceLogicalEntityPreservationSet.GetIsContextSelectedForPreservation(this.SourceDefinition);
    }
    this.PrepareSelfAndDescendantsForMigrationToTarget();
  }

  public override bool CanPreserveEntireEntity { get; }

  public override bool IsSelectedForPreservation { get; }

  protected override void PrepareSelfAndDescendantsForMigrationToTarget()
  {
    this._logicalGroupPreservationCandidates = new List<ILogicalParameterGroupPreservationCandidate>(this.SourceDefinition.Groups.Count);
    this._countOfBytesThatDifferFromFirmwareDefaults = 0;
    foreach (KeyValuePair<ushort, ILogicalParameterGroup> group in this.SourceDefinition.Groups)
    {
      // For one specific context and group key pair no candidate is created, so that group is
      // neither counted nor registered.
      if (this.Id != (ushort) 67 || group.Key != (ushort) 85)
      {
        bool targetGroupExists = true;
        ILogicalParameterGroup targetGroup = null;
        // A missing target group falls back to the base TargetDefinitionGroups lookup, and targetGroupExists
        // stays false so this group's bytes are never counted as differing.
        if (this.TargetDefinition?.Groups?.TryGetValue(group.Key, out targetGroup) != true)
        {
          ExtendCategorizedLogger.Info(this.Logger, "Group " + this.SourceDefinition.Name + "::" + group.Value.Name + " does not exist in the target definition.");
          this.TargetDefinitionGroups.TryGetValue(group.Key, out targetGroup);
          targetGroupExists = false;
        }
        // A factory override on the preservation context, when set, replaces the default group
        // candidate type, with the same arguments passed either way.
        ILogicalParameterGroupPreservationCandidate preservationCandidate = this.PreservationContext.LogicalEntityPreservationCandidateFactoryOverride == null ? (ILogicalParameterGroupPreservationCandidate) new LogicalParameterGroupPreservationCandidate(group.Value, (ILogicalParameterContextPreservationCandidate) this, this.SourceDeviceValues, this.TargetDeviceSimulatedFactorySettings, this.TargetFirmwareDefaults, this.PreservationContext, this.Logger, targetGroup) : this.PreservationContext.LogicalEntityPreservationCandidateFactoryOverride.CreateLogicalParameterGroupPreservationCandidate(group.Value, (ILogicalParameterContextPreservationCandidate) this, this.SourceDeviceValues, this.TargetDeviceSimulatedFactorySettings, this.TargetFirmwareDefaults, this.PreservationContext, this.Logger, targetGroup);
        // Counted bytes come from the source group definition, not the target group.
        if (!preservationCandidate.PreferUpdatingFirmwareDefaultsToCopyingEntity & targetGroupExists)
          this._countOfBytesThatDifferFromFirmwareDefaults += preservationCandidate.SourceDefinition.GetByteCount();
        this._logicalGroupPreservationCandidates.Add(preservationCandidate);
      }
    }
  }

  public override void RegisterSelfAndDescendentsForMigration(
    IParameterMigrationRegistrar migrationRegistrar,
    bool isAncestorBeingSavedOrCopiedDirectly)
  {
    // Registration depends on the group list and differing-byte total built during preparation.
    if (this._logicalGroupPreservationCandidates == null)
      throw new System.InvalidOperationException("PrepareSelfAndDescendantsForMigrationToTarget must be called before registering context " + this.SourceDefinition.Name + " for migration.");
    int byteCount = this.SourceDefinition.GetByteCount();
    // Integer halving: with 100 bytes, 51 differing bytes gives true but 50 gives false.
    bool mostBytesDiffer = this._countOfBytesThatDifferFromFirmwareDefaults > byteCount / 2;
    bool isSmallContext = byteCount < 50;
    bool isLargeContext = byteCount > 150;
    // Contexts over 150 bytes register whenever they can be preserved; those from 50 to 150 bytes
    // need most bytes to differ; those under 50 bytes never register here. For example, 120 bytes
    // with 70 differing registers, since 70 > 60.
    bool isSelfRegisteredForMigration = this.CanPreserveEntireEntity && (isLargeContext || mostBytesDiffer && !isSmallContext);
    // An ancestor saved or copied directly forces registration of any context that can be
    // preserved, whatever its size.
    if (!isSelfRegisteredForMigration & isAncestorBeingSavedOrCopiedDirectly && this.CanPreserveEntireEntity)
      isSelfRegisteredForMigration = true;
    if (isSelfRegisteredForMigration)
      migrationRegistrar.RegisterForPreservation((ILogicalEntityPreservationCandidate<ILogicalParameterContext>) this);
    foreach (ILogicalParameterGroupPreservationCandidate preservationCandidate in this._logicalGroupPreservationCandidates)
    {
      int groupCoveredByContext;
      if (!isSelfRegisteredForMigration)
      {
        groupCoveredByContext = 0;
      }
      else
      {
        bool? targetHasGroup = this.TargetDefinition?.Groups?.ContainsKey(preservationCandidate.Id);
        // A group counts as covered only when the context registered itself and the target
        // definition has a group with the same id; a null target definition or group map counts as
        // not covered.
        groupCoveredByContext = targetHasGroup.GetValueOrDefault() ? 1 : 0;
      }
      bool isTargetContextRegistered = groupCoveredByContext != 0;
      preservationCandidate.RegisterSelfAndDescendentsForMigration(migrationRegistrar, isTargetContextRegistered);
    }
  }
}

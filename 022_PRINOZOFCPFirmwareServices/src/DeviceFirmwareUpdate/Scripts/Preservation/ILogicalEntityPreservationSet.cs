using System.Collections.Generic;
using PRINOZO.Common.Parameters.LogicalModel.Entity;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;

/// <summary>
/// When migrating parameter values to a target device image, an instance of this interface is consulted
/// to determine which <see cref="ILogicalParameterContext"/>s, <see cref="ILogicalParameterGroup"/>s,
/// and <see cref="ILogicalParameter"/>s are to be preserved, and in some cases, what element ranges will be preserved.
/// </summary>
public interface ILogicalEntityPreservationSet
{
    /// <summary>
    /// Produces <c>true</c> if the specified <see cref="ILogicalParameterContext" /> is being preserved.
    /// </summary>
    bool GetIsContextSelectedForPreservation(ILogicalParameterContext context);

    /// <summary>
    /// Produces <c>true</c> if the specified <see cref="ILogicalParameterGroup" /> is being preserved.
    /// </summary>
    bool GetIsGroupSelectedForPreservation(ILogicalParameterContext context, ILogicalParameterGroup group);

    /// <summary>
    /// Produces <c>true</c> if the specified <see cref="ILogicalParameter" /> entire range
    /// of elements is being preserved. If a partial range is being preserved, or if the
    /// parameter is not being preserved, this method will produce <c>false</c>
    /// </summary>
    bool GetIsEntireParameterSelectedForPreservation(ILogicalParameterContext context,
        ILogicalParameter parameter);

    /// <summary>
    /// Produces <c>true</c> if all or a subset of the ranges of elements associated with
    /// the specified <see cref="ILogicalParameter" /> is being preserved. The
    /// <paramref name="preservedElementRanges"/> returned indicates the specific ranges of elements, if any,
    /// that will be preserved.
    /// </summary>
    bool TryGetParameterElementRangesSelectedForPreservation(ILogicalParameterContext context,
        ILogicalParameter parameter, out IReadOnlyCollection<ElementRange> preservedElementRanges);

    /// <summary>
    /// Add a parameter to the preservation set. If a preservation set is being created
    /// that deliberately excludes all items by default rather than including all items by
    /// default, its implementation of this method will explain why the exclusionary nature
    /// of the preservation set impacts the parameter specified, and this method will stop execution.
    /// </summary>
    void AddParameterToPreserve(ILogicalParameterContext? context, ILogicalParameter parameter);
}

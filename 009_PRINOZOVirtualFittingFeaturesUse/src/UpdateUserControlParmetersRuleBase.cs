/*
 * Provides the shared path from a gesture adjustment to the string parameter values of
 * user-control position entries. Derived rules call UpdateParameter or GetParameterValue, which
 * pick a column of the position map by ear-to-ear state and fitting side, then read the value
 * stored there for the adjustment's position. The static helpers map a transmitter flag to the
 * transmitter or ordinary variant of each key or gesture, so rules share one code path for both.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation
{
  /// <summary>
  /// One position entry: its key, the map from user-control functions to parameter values, and the
  /// current parameter value as a string, which the rules read and overwrite.
  /// </summary>
  public interface IUserControlPositionData
  {
    UserControlPositionDataKey Key { get; }
    IPositionMap<UserControlFunction> PositionMap { get; }
    string ParameterValue { get; set; }
  }
}

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
  public abstract class UpdateUserControlParmetersRuleBase
  {
    protected readonly IReadOnlyDictionary<UserControlPositionDataKey, IUserControlPositionData> _positionDataObjects;

    private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
    /// <summary>
    /// Cache for the Side property; null until the first read.
    /// </summary>
    private Side? _side;

    public abstract void Apply(bool isDeserializing);

    protected UpdateUserControlParmetersRuleBase(
      IReadOnlyDictionary<UserControlPositionDataKey, IUserControlPositionData> positionDataObjects,
      IFittingConfigurationFeature fittingConfigurationFeature)
    {
      _positionDataObjects = positionDataObjects.ThrowIfNull(nameof(positionDataObjects));
      _fittingConfigurationFeature = fittingConfigurationFeature.ThrowIfNull(nameof(fittingConfigurationFeature));
    }

    /// <summary>
    /// Read from the fitting configuration on first use and then kept, so a side change made after
    /// that is not seen by this instance.
    /// </summary>
    protected Side Side
    {
      get
      {
        if (!_side.HasValue)
        {
          _side = _fittingConfigurationFeature.Side.Position.AsEnum();
        }

        return _side.GetValueOrDefault();
      }
    }

    /// <summary>
    /// Looks up the entry for the key, computes its value and stores it. It returns the same string
    /// so callers can copy it into other entries without recomputing.
    /// </summary>
    protected string UpdateParameter(UserControlPositionDataKey key,
      IGestureAdjustment gestureAdjustment,
      bool forceE2E = false)
    {
      var target = _positionDataObjects[key];
      var value = GetParameterValue(target.PositionMap, gestureAdjustment, forceE2E);
      target.ParameterValue = value;
      return value;
    }

    protected string GetParameterValue(IPositionMap<UserControlFunction> positionMap, IGestureAdjustment gestureAdjustment, bool forceE2E = false)
    {
      string e2eParameterIdentifier;
      // forceE2E takes the ear-to-ear branch even when the adjustment's ear-to-ear state is not
      // set. Maps with per-side columns, detected by the presence of the left identifier, use the
      // left or right column according to Side; other maps use one shared column.
      if (forceE2E || gestureAdjustment.IsEarToEarSet())
      {
        if (positionMap.ParameterIdentifiers.Contains("#E2ELeft"))
        {
          e2eParameterIdentifier = Side == Side.Left
            ? "#E2ELeft"
            : "#E2ERight";
        }
        else
        {
          e2eParameterIdentifier = "#E2EEnable";
        }
      }
      else if (positionMap.ParameterIdentifiers.Contains("#NoE2ELeft"))
      {
        e2eParameterIdentifier = Side == Side.Left
          ? "#NoE2ELeft"
          : "#NoE2ERight";
      }
      else
      {
        e2eParameterIdentifier = "#NoE2E";
      }

      // Example: with ear-to-ear set, Side right, and identifiers that include #E2ELeft, this
      // gives #E2ERight. If that identifier sits at index 3, the result is the fourth parameter
      // value of the adjustment's position, converted with ToString. A negative index or a
      // position missing from the map gives the string 0.
      var e2eParameterIndex = positionMap.GetParameterIndex(e2eParameterIdentifier);

      // get the parameter if it exists.
      return e2eParameterIndex > -1 && positionMap.ContainsPosition(gestureAdjustment.Position)
        ? positionMap[gestureAdjustment.Position].ParameterValues[e2eParameterIndex].ToString()
        : "0";
    }

    /// <summary>
    /// Each helper below returns the transmitter variant of its key or gesture when the flag is
    /// true and the ordinary one otherwise; for example, GetShortPressUp(true) gives
    /// ShortPressUpTransmitter.
    /// </summary>
    public static UserControlPositionDataKey GetExtendedPressUp(bool isTransmitterGesture) => isTransmitterGesture
      ? UserControlPositionDataKey.ExtendedPressUpTransmitter
      : UserControlPositionDataKey.ExtendedPressUp;

    public static UserControlPositionDataKey GetExtendedPressDown(bool isTransmitterGesture) =>
      isTransmitterGesture
        ? UserControlPositionDataKey.ExtendedPressDownTransmitter
        : UserControlPositionDataKey.ExtendedPressDown;

    public static UserControlPositionDataKey GetExtendedPressHoldUp(bool isTransmitterGesture) =>
      isTransmitterGesture
        ? UserControlPositionDataKey.ExtendedPressHoldUpTransmitter
        : UserControlPositionDataKey.ExtendedPressHoldUp;

    public static UserControlPositionDataKey GetExtendedPressHoldDown(bool isTransmitterGesture) =>
      isTransmitterGesture
        ? UserControlPositionDataKey.ExtendedPressHoldDownTransmitter
        : UserControlPositionDataKey.ExtendedPressHoldDown;

    public static UserControlPositionDataKey GetExtendedPressReleaseUp(bool isTransmitterGesture) =>
      isTransmitterGesture
        ? UserControlPositionDataKey.ExtendedPressReleaseUpTransmitter
        : UserControlPositionDataKey.ExtendedPressReleaseUp;

    public static UserControlPositionDataKey GetExtendedPressReleaseDown(bool isTransmitterGesture) =>
      isTransmitterGesture
        ? UserControlPositionDataKey.ExtendedPressReleaseDownTransmitter
        : UserControlPositionDataKey.ExtendedPressReleaseDown;

    public static UserControlPositionDataKey GetShortPressUp(bool isTransmitterGesture) =>
      isTransmitterGesture
        ? UserControlPositionDataKey.ShortPressUpTransmitter
        : UserControlPositionDataKey.ShortPressUp;

    public static UserControlPositionDataKey GetShortPressDown(bool isTransmitterGesture) =>
      isTransmitterGesture
        ? UserControlPositionDataKey.ShortPressDownTransmitter
        : UserControlPositionDataKey.ShortPressDown;

    public static UserControlGesture GetGestureExtendedPress(bool isTransmitterGesture) =>
      isTransmitterGesture
        ? UserControlGesture.GestureExtendedPressTransmitter
        : UserControlGesture.GestureExtendedPress;
  }
}

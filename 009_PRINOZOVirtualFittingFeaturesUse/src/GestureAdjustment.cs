using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using System;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation;

/// <summary>
/// This adjustment exposes functions that are in addition to the common ones in UCFunction.
/// The typical use for this would be for a tap or rotate gesture that can be programmed to a user selectable set of Controls.
/// </summary>
public sealed class GestureAdjustment : IGestureAdjustment
{
    /// <summary>
    /// Filled by the component framework rather than the constructor, so it is null until injection
    /// runs. OnGesturePositionChanged tolerates that, but the Position setter does not.
    /// </summary>
    [NeedsDependency]
    private readonly IDeserializationNotifier _deserializationNotifier;
    /// <summary>
    /// The wrapped adjustment that actually holds the gesture's function. Enabled, Position,
    /// PositionMap and DependsOn all pass straight through to it.
    /// </summary>
    private readonly IAdjustment<UserControlFunction> _gestureAdjustment;

    public GestureAdjustment(UserControlGesture userControlGesture,
                             IAdjustment<UserControlFunction> gestureAdjustment,
                             IAdjustment<bool> earToEarAdjustment,
                             IAdjustment<bool> enableAdjustment,
                             string? catStringKeyOverride = null)
    {
        // Only the wrapped adjustment is null-checked. The ear-to-ear and enable adjustments are
        // stored as given and may be null.
        _gestureAdjustment = gestureAdjustment.ThrowIfNull(nameof(gestureAdjustment));

        EarToEarAdjustment = earToEarAdjustment;
        EnableAdjustment = enableAdjustment;
        UserControlGesture = userControlGesture;

        // Re-raises with this wrapper as the sender, so subscribers see the gesture adjustment
        // rather than the inner one.
        gestureAdjustment.EnabledChanged += (sender, args) =>
        {
            EnabledChanged?.Invoke(this, args);
        };
        // Position changes are not forwarded directly. They go through OnGesturePositionChanged,
        // which replaces the deserializing flag with the notifier's state.
        gestureAdjustment.PositionChanged += (sender, args) =>
        {
            OnGesturePositionChanged(args);
        };

        // An explicit key override wins; otherwise the gesture's own string key is used.
        CatStringKey = catStringKeyOverride ?? userControlGesture.StringKey();
    }

    /// <summary>
    /// When the gesture adjustment notifies a position change, handle the case where the deserialization flags are not correct in certain situations.
    /// Tap2BNC is notifying occanionally because b1 loads first and changes onboard parameter values, however the deserializationnotifier flag has been reset already, which means we need to check whether the notification has already occured here.
    /// </summary>
    private void OnGesturePositionChanged(PositionChangedEventArgs<UserControlFunction> args)
    {
        // Null-conditional access treats a not-yet-injected notifier as "not deserializing"
        // instead of throwing.
        bool isDeserializationNotificationProgressing = _deserializationNotifier?.IsDeserializing == true || _deserializationNotifier?.IsNotifyingDeserializationCompleted == true;

        // The forwarded flag is the notifier's view, so it is true for any change during
        // deserialization or its completion notice, even when the inner event said false, and
        // false for a late report whose inner event claims deserialization after the notifier reset.
        PositionChanged?.Invoke(this, new PositionChangedEventArgs<UserControlFunction>(args.OldPosition, args.NewPosition, isDeserializationNotificationProgressing));
    }

    public bool Enabled { get => _gestureAdjustment.Enabled; set => _gestureAdjustment.Enabled = value; }

    public event EventHandler? EnabledChanged;

    public event EventHandler<PositionChangedEventArgs<UserControlFunction>>? PositionChanged;

    public UserControlFunction Position
    {
        get => _gestureAdjustment.Position;
        set
        {
            // Setting the current value does not touch the inner adjustment, so it raises nothing
            // itself.
            if (value == _gestureAdjustment.Position)
            {
                // During deserialization or its completion notice, listeners still get an
                // unchanged-value event, so a reload of the same function is observed. This
                // dereferences the notifier without a null check.
                if (_deserializationNotifier.IsDeserializing || _deserializationNotifier.IsNotifyingDeserializationCompleted)
                {
                    PositionChanged?.Invoke(this, new PositionChangedEventArgs<UserControlFunction>(value, value, true));
                }
            }
            else
            {
                // A real change goes to the inner adjustment, whose PositionChanged comes back
                // through OnGesturePositionChanged.
                _gestureAdjustment.Position = value;
            }
        }
    }

    /// <inheritdoc/>
    public IPositionMap<UserControlFunction> PositionMap => _gestureAdjustment.PositionMap;

    /// <inheritdoc/>
    IReadOnlyPositionMap<UserControlFunction> IReadOnlyAdjustment<UserControlFunction>.PositionMap => PositionMap;

    public UserControlGesture UserControlGesture { get; }

    /// <inheritdoc/>
    public string? CatStringKey { get; init; }

    public IAdjustment<bool> EarToEarAdjustment { get; }

    public IAdjustment<bool> EnableAdjustment { get; }

    public IDisposable DependsOn<TIndependentPosition>(IReadOnlyAdjustment<TIndependentPosition> independentAdjustment, IAdjustmentPositionDependencyRule<TIndependentPosition, UserControlFunction> positionDependencyRule)
    {
        return _gestureAdjustment.DependsOn(independentAdjustment, positionDependencyRule);
    }
}

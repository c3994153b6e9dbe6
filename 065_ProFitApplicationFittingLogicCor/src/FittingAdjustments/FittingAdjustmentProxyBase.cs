namespace ProFit.Application.FittingLogicCore.FittingAdjustments;

using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

/// <summary>
/// Acts as a base for <see cref="IAdjustment{T}"/> <see href="https://refactoring.guru/design-patterns/proxy">Proxy</see>s used by the fitting adjustments views.
/// </summary>
/// <typeparam name="T">Generic type T that can define an <see cref="IAdjustment{T}"/>.</typeparam>
public class FittingAdjustmentProxyBase<T, TPositionMapProxy, TPositionItemProxy> : IAdjustment<T>, IUpDownAdjustment, IMinMaxMeasurableAdjustment
    where TPositionMapProxy : PositionMapProxy<T, TPositionItemProxy>, new()
    where TPositionItemProxy : PositionItemProxy, new()
{
    /// <summary>
    /// Gets the <see cref="IAdjustment{T}"/> that this proxy is wrapping.
    /// </summary>
    public IAdjustment<T> RealAdjustment { get; private set; }

    /// <summary>
    /// Gets the custom <see cref="IPositionMap{T}"/> defined by this proxy class.
    /// </summary>
    protected TPositionMapProxy PositionMapProxy { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="FittingAdjustmentProxyBase{T, TPositionMapProxy, TPositionItemProxy}"/> class.
    /// </summary>
    /// <param name="adj">The <see cref="IAdjustment{T}"/> being proxied.</param>
    public FittingAdjustmentProxyBase(IAdjustment<T> adj)
    {
        RealAdjustment = adj;
        // The PositionChanged accessor forwards to RealAdjustment, so this handler is attached to
        // the real adjustment. Dispose must detach it, or the real adjustment keeps this proxy
        // alive.
        PositionChanged += RealAdjustment_PositionChanged;

        // Initialize the position map for this proxy
        PositionMapProxy = new TPositionMapProxy();
        // The proxy map is built from the real map once, here; later changes to the real map are
        // not mirrored.
        PositionMapProxy.Initialize(RealAdjustment.PositionMap);
    }

    /// <summary>
    /// Called when the position changes.
    /// </summary>
    public virtual void RealAdjustment_PositionChanged(object? sender, PositionChangedEventArgs<T> e)
    {
    }

    /// <inheritdoc/>
    public virtual bool Enabled
    {
        get => RealAdjustment?.Enabled ?? false;
        set
        {
            if (RealAdjustment != null)
            {
                RealAdjustment.Enabled = value;
            }
        }
    }

    /// <inheritdoc/>
    public virtual event EventHandler EnabledChanged
    {
        add
        {
            if (RealAdjustment != null)
            {
                RealAdjustment.EnabledChanged += value;
            }
        }

        remove
        {
            if (RealAdjustment != null)
            {
                RealAdjustment.EnabledChanged -= value;
            }
        }
    }

    /// <summary>
    /// Event raised when <see cref="Position"/> is modified.
    /// </summary>
    public event EventHandler<PositionChangedEventArgs<T>>? PositionChangeAttempted;

    /// <inheritdoc/>
    public virtual T Position
    {
        get => RealAdjustment == null ? default! : RealAdjustment.Position;
        set
        {
            if (RealAdjustment != null)
            {
                // Raised before the change while RealAdjustment.Position still holds the old
                // value; this event is raised even when the new value equals the old one.
                PositionChangeAttempted?.Invoke(this, new(RealAdjustment.Position, value));

                // Store off the min and max before setting the position, so we can correctly calculate if the min
                // and max have changed afterwards
                var prevIsMin = IsMin;
                // IsMin and IsMax are read before and after the assignment so their change events
                // fire only when the state actually flips, e.g. from the top position to one below
                // it.
                var prevIsMax = IsMax;
                RealAdjustment.Position = value;

                // Call the min and max change methods
                if (prevIsMax != IsMax)
                {
                    OnIsMaxChanged();
                }

                if (prevIsMin != IsMin)
                {
                    OnIsMinChanged();
                }
            }
        }
    }

    /// <inheritdoc/>
    public virtual IPositionMap<T>? PositionMap => PositionMapProxy as IPositionMap<T> ?? RealAdjustment?.PositionMap;

    /// <inheritdoc/>
    public virtual event EventHandler<PositionChangedEventArgs<T>> PositionChanged
    {
        add
        {
            if (RealAdjustment != null)
            {
                RealAdjustment.PositionChanged += value;
            }
        }

        remove
        {
            if (RealAdjustment != null)
            {
                RealAdjustment.PositionChanged -= value;
            }
        }
    }

    /// <inheritdoc/>
    public virtual void SetToMax()
    {
        // Make sure to use the orderd positions so that we order them
        var positions = OrderedPositions();
        if (positions != null)
        {
            // The last ordered position is the maximum; an empty list makes Last throw.
            Position = positions.Last();
        }
    }

    /// <inheritdoc/>
    public virtual void SetToMin()
    {
        // Make sure to use the orderd positions so that we order them
        var positions = OrderedPositions();
        if (positions != null)
        {
            // The first ordered position is the minimum; an empty list makes First throw.
            Position = positions.First();
        }
    }

    /// <inheritdoc/>
    public virtual T MaxPosition
    {
        get
        {
            // Make sure to use the orderd positions so that we order them
            var positions = OrderedPositions();
            // When there are no ordered positions this returns default(T) rather than throwing.
            return (positions == null) ? default! : positions.Last();
        }
    }

    /// <summary>
    /// Gets a list of all the positions in order.
    /// </summary>
    public IEnumerable<int> Positions { get; private set; }

    /// <summary>
    /// Gets a collection of the orignal indexes of the enabled positions in the order they appear.
    /// </summary>
    public virtual IEnumerable<int> EnabledPositions => Enumerable.Range(0, PositionMap.Count).Where(x => PositionMap.OrderedPositionItems[x].Enabled);

    /// <inheritdoc/>
    public virtual void Decrement()
    {
        var idx = GetIndexOfPos(Position);
        // A position not in the list gives -1, so Decrement does nothing.
        if (idx > 0)
        {
            Position = OrderedPositions()![idx - 1];
        }
    }

    /// <inheritdoc/>
    public virtual void Increment()
    {
        var idx = GetIndexOfPos(Position);
        // Also runs for -1, so a position not in the list moves to the first one, index 0.
        if (idx < PositionMap.Count - 1)
        {
            Position = OrderedPositions()![idx + 1];
        }
    }

    /// <summary>
    /// Gets a list of all the positions in the <see cref="PositionMap"/>.
    /// </summary>
    protected List<T>? OrderedPositions()
    {
        // A fresh list is made on every call, so callers can index into it freely.
        return ((IReadOnlyPositionMap<T>?)PositionMap)?.OrderedPositions?.ToList();
    }

    /// <summary>
    /// Gets the index of <paramref name="pos"/>.
    /// </summary>
    /// <param name="pos">Position to get index of.</param>
    protected int GetIndexOfPos(T pos)
    {
        var allPos = OrderedPositions();
        // Returns -1 when there is no map or the position is not in it.
        return allPos == null ? -1 : allPos.IndexOf(pos);
    }

    /// <inheritdoc/>
    public virtual bool IsMax
    {
        get
        {
            var positions = OrderedPositions();
            // The last index comes from PositionMap.Count, which has to match the number of
            // ordered positions; a count of zero makes the index -1 and throws.
            return positions != null && EqualityComparer<T>.Default.Equals(Position, positions[PositionMap.Count - 1]);
        }
    }

    /// <summary>
    /// Occurs when the maximum value changes.
    /// </summary>
    public event EventHandler? IsMaxChanged;

    /// <summary>
    /// Raises the IsMaxChanged event.
    /// </summary>
    private void OnIsMaxChanged() => IsMaxChanged?.Invoke(this, EventArgs.Empty);

    /// <inheritdoc/>
    public virtual bool IsMin
    {
        get
        {
            var positions = OrderedPositions();
            // An empty ordered list makes index 0 throw.
            return positions != null && EqualityComparer<T>.Default.Equals(Position, positions[0]);
        }
    }

    /// <summary>
    /// Occurs when the minimum value changes.
    /// </summary>
    public event EventHandler? IsMinChanged;

    /// <summary>
    /// Raises the IsMinChanged event.
    /// </summary>
    private void OnIsMinChanged() => IsMinChanged?.Invoke(this, EventArgs.Empty);

    /// <inheritdoc/>
    public virtual int On => 1;

    ///<inheritdoc/>
    public override int GetHashCode() => RealAdjustment.GetHashCode();

    // Explicit implementation that returns the position map of this proxy
    IReadOnlyPositionMap<T>? IReadOnlyAdjustment<T>.PositionMap => PositionMap;

    ///<inheritdoc/>
    public IDisposable DependsOn<TIndependentPosition>(IReadOnlyAdjustment<TIndependentPosition> independentAdjustment, IAdjustmentPositionDependencyRule<TIndependentPosition, T> positionDependencyRule)
    {
        // Disposing the returned handle detaches the rule. The rule is given this proxy, so
        // positions it sets go through the proxy setter and raise its events.
        return independentAdjustment.SubscribeToPositionChanged(
            (s, e) => { positionDependencyRule.Apply(independentAdjustment, e, this); });
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public virtual void Dispose()
    {
        PositionChanged -= RealAdjustment_PositionChanged;
    }
}

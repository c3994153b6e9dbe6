using System;
using System.Globalization;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
  /// <summary>
  /// Provides a complete implementation of <see cref="IAdjustment{TPosition}"/> that only requires the inheritor to
  /// provide a concrete property getter and setter for the <see cref="Position"/> property.
  /// </summary>
  /// <typeparam name="TPosition">The type of the adjustment position.</typeparam>
  public abstract class AdjustmentBase<TPosition> : IIndexedAdjustment<TPosition>
  {
    #region Private data

#pragma warning disable IDE1006 // Naming Styles
    protected internal readonly string Name;
#pragma warning restore IDE1006 // Naming Styles

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="AdjustmentBase{TPosition}"/> class.
    /// </summary>
    /// <param name="positionMap">The unqualified position map.</param>
    /// <param name="name">The name of the adjustment.</param>
    protected AdjustmentBase(IPositionMap<TPosition> positionMap, string name)
    {
      positionMap.ThrowIfNull(nameof(positionMap));
      name.ThrowIfNullOrWhiteSpace(nameof(name));

      PositionMap = positionMap;
      Name = name;
    }

    #endregion

    #region Public methods

    internal static string CreateName(string interfaceName, string adjustmentName, int? presetIndex)
    {
      // Produces "interface[preset].adjustment" with the invariant culture, e.g. ("Bass", "Gain",
      // 2) gives "Bass[2].Gain"; with a null preset the bracket part is dropped, giving
      // "Bass.Gain".
      return string.Format(CultureInfo.InvariantCulture, "{0}{1}.{2}", interfaceName,
        presetIndex != null ? "[" + presetIndex.ToString() + "]" : string.Empty, adjustmentName);
    }

    #endregion

    #region IIndexedAdjustment members

    /// <summary>
    /// Gets or sets the index of current position.
    /// </summary>
    /// <value>The index of current position.</value>
    /// <remarks>
    /// This property does not set the parameter backing the adjustment itself; it sets <see cref="Position"/>, whose
    /// concrete implementation does.
    /// </remarks>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="value"/> must not be outside the range of allowed position indexes.
    /// </exception>
    public int PositionIndex
    {
      // Depends on GetIndexOfPosition, so a position absent from the map reads as
      // NumberOfPositions.
      get => GetIndexOfPosition(Position);

      set
      {
        // Valid indexes run from 0 to Count - 1; an empty map rejects every index.
        if (value < 0 || value >= PositionMap.Count)
        {
          throw new ArgumentOutOfRangeException(nameof(value), value,
            FormattableString.Invariant($"Must not be outside the range of allowed position indexes. Adjustment: {Name}"));
        }

        // Setting goes through Position so the subclass's setter, which writes the parameter and
        // raises events, is the only write path.
        Position = PositionMap.OrderedPositions[value];
      }
    }

    public int NumberOfPositions => PositionMap.Count;

    /// <summary>
    /// Determines whether the specified position index is enabled.
    /// </summary>
    /// <param name="positionIndex">The position index.</param>
    /// <returns><see langword="True" /> if enabled; otherwise, <see langword="false" />.</returns>
    public bool IsPositionIndexEnabled(int positionIndex) => PositionMap.OrderedPositionItems[positionIndex].Enabled;

    #endregion

    #region Protected and private methods

    /// <summary>
    /// Returns PositionMap.Count when no position is equal, so the result is one past the last
    /// valid index rather than -1; callers must range-check it before using it as an index.
    /// </summary>
    protected int GetIndexOfPosition(TPosition position)
    {
      int index;
      for (index = 0; index < PositionMap.Count; index++)
      {
        // Comparison uses Equals on the position type, so positions compare by value only where
        // TPosition overrides Equals.
        if (PositionMap.OrderedPositions[index].Equals(position))
        {
          break;
        }
      }

      return index;
    }

    #endregion

    #region IAdjustment members

    public abstract event EventHandler<PositionIndexChangedEventArgs> PositionIndexChanged;
    public abstract event EventHandler EnabledChanged;

    public abstract event EventHandler<PositionChangedEventArgs<TPosition>> PositionChanged;

    public abstract bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets the adjustment position.
    /// </summary>
    /// <remarks>A concrete implementation is required because no parameter holder exists at this layer.</remarks>
    /// <value>The position.</value>
    public abstract TPosition Position { get; set; }

    public IPositionMap<TPosition> PositionMap { get; }

    IReadOnlyPositionMap<TPosition> IReadOnlyAdjustment<TPosition>.PositionMap => PositionMap;

    #endregion

    #region Adjustment chaining

    /// <summary>
    /// Sets up the current adjustment to depend on another adjustment such that when the independent adjustment's
    /// position changes, the provided position dependency rule is applied to the current adjustment.
    /// </summary>
    /// <typeparam name="TIndependentPosition">
    /// The type of the other indepdendent adjustment's position.
    /// </typeparam>
    /// <param name="independentAdjustment">The independent adjustment.</param>
    /// <param name="positionDependencyRule">
    /// The position dependency rule.
    /// </param>
    /// <returns>The IDisposable object, which allows for explicit unsubscribing from the adjustment.</returns>
    public IDisposable DependsOn<TIndependentPosition>(IReadOnlyAdjustment<TIndependentPosition> independentAdjustment,
      IAdjustmentPositionDependencyRule<TIndependentPosition, TPosition> positionDependencyRule)
    {
      independentAdjustment.ThrowIfNull(nameof(independentAdjustment));
      positionDependencyRule.ThrowIfNull(nameof(positionDependencyRule));

      // The returned subscription is the only handle for removing the dependency; dropping it
      // keeps this adjustment reachable from the independent one.
      return independentAdjustment.SubscribeToPositionChanged((_, args) =>
      {
        // The rule receives both adjustments and the change arguments, so it decides the new
        // position of this adjustment on every position change of the other.
        positionDependencyRule.Apply(independentAdjustment, args, this);
      });
    }

    #endregion

    public override string ToString()
    {
      return FormattableString.Invariant($"{Name}: {Position}");
    }
  }
}

using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation.Rules
{
    public class FavoriteButtonActionDependsOnMemoryFourEnvironmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, FavoriteButtonAction>
    {
        private readonly FavoriteButtonAction _defaultAction;

        public FavoriteButtonActionDependsOnMemoryFourEnvironmentRule(FavoriteButtonAction defaultAction)
        {
            defaultAction.ThrowIfNull(nameof(defaultAction));

            _defaultAction = defaultAction;
        }

        public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<FavoriteButtonAction> affectedAdjustment)
        {
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var favoriteButtonAction = affectedAdjustment;
            // Models whose favorite button has no jump-to-memory-4 action need no update, and
            // indexing the map for it is avoided.
            if (!favoriteButtonAction.PositionMap.ContainsPosition(FavoriteButtonAction.JumpToMemory4))
                return;

            // A null changing adjustment is handled as the deserializing case; changingAdjustment
            // is not null-checked like the other arguments.
            if (changingAdjustment == null)
            {
                // Out favoriteButtonAction is currently in the process of being deserialized, and the serialized values of the
                // environment adjustment is Memory4.  We have not deserialized that yet, and when we do, it will fire a position changed
                // event that will reset our enabled state.
                affectedAdjustment.PositionMap[FavoriteButtonAction.JumpToMemory4].Enabled = false;
                return;
            }

            // Any environment other than Disabled counts as memory 4 being in use.
            var isMemory4EnvironmentEnabled = changingAdjustment.Position != EnvironmentName.Disabled;
            
            // The fallback must happen before the action is disabled below, so the button never
            // holds a disabled action; it only applies while the button itself is enabled.
            if (!isMemory4EnvironmentEnabled && favoriteButtonAction.Position == FavoriteButtonAction.JumpToMemory4 && favoriteButtonAction.Enabled == true)
                favoriteButtonAction.Position = _defaultAction;

            favoriteButtonAction.PositionMap[FavoriteButtonAction.JumpToMemory4].Enabled = isMemory4EnvironmentEnabled;
        }
    }
}

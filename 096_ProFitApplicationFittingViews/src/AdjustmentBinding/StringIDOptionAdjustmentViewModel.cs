/*
 * Option view model whose choice ids are the positions themselves. An index is turned into a
 * position by finding which position's map item is the same object as the item at that index in
 * the ordered item list.
 */
using ProFit.Framework.Components;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Utils;
using System;
using System.Collections.Generic;
using ProFit.Resources.GlobalResources;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class StringIDOptionAdjustmentViewModel<T> : OptionAdjustmentViewModel<T>
    {
        #region Constructors

        public StringIDOptionAdjustmentViewModel(OptionAdjustmentMediator<T> mediator, FittingSide side, IAdjustment<T> adjustment, string adjustmentName, ToolTipSource toolTipSource, Func<IEnumerable<NGIOptionAdjustmentChoice<T>>, IEnumerable<NGIOptionAdjustmentChoice<T>>> sortChoices, IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null)
            : base(mediator, side, adjustment, toolTipSource, sortChoices, presetEnvironmentAdjustment, true)
        {
        }

        #endregion

        #region Protected Methods

        protected override object GetIdFromIndex(int index)
        {
            // Walks the ordered positions and returns the first one whose map item is that exact
            // item.
            foreach (var position in OptionAdjustment.PositionMap.OrderedPositions)
            {
                // Both sides are cast to object, so == compares references rather than calling any
                // equality that T's items define.
                if ((object)OptionAdjustment.PositionMap.OrderedPositionItems[index] == (object)OptionAdjustment.PositionMap[position])
                {
                    return position;
                }
            }

            // Reached when no position maps to that item. The result is default(T), which is null
            // for reference types.
            return default(T);
        }

        #endregion
    }
}

using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Data type interpretation strategy for the FittingFormulaName.
    /// The main difference is that the check for the selection being different is based on the Position object of the choice.
    /// </summary>
    internal class FittingFormulaOptionAdjustmentChoiceInterpreterStrategy : IOptionAdjustmentChoiceInterpreterStrategy
    {
        #region Public methods.

        /// <summary>
        /// Determines whether the two choices are different, based only on their Position.
        /// </summary>
        /// <param name="selection1">First object to compare.</param>
        /// <param name="selection2">Second object to compare.</param>
        public override bool SelectionsAreDifferent(object selection1, object selection2)
        {
            var choice1 = ((NGIOptionAdjustmentChoice<FittingFormulaName>)selection1);
            var choice2 = ((NGIOptionAdjustmentChoice<FittingFormulaName>)selection2);
            // Only Position is compared, so choices with different IDs or Names at the same
            // Position count as equal.
            return (!choice1.Position.Equals(choice2.Position));
        }

        /// <summary>
        /// Determines whether the two item sources have a different Position at any step.  Expects that the item sources are in the same order and have the same items.
        /// </summary>
        /// <param name="taper1">Expects an IEnumerable of NGIOptionAdjustmentChoice to compare against the second item source.</param>
        /// <param name="taper2">Expects an IEnumerable of NGIOptionAdjustmentChoice to compare against the first item source.</param>
        public override bool TapersAreDifferent(object taper1, object taper2)
        {
            var choices1 = (IEnumerable<NGIOptionAdjustmentChoice<FittingFormulaName>>)taper1;
            var choices2 = (IEnumerable<NGIOptionAdjustmentChoice<FittingFormulaName>>)taper2;
            for (int index = 0; index < choices1.Count(); index++)
            {
                // Enabled state is not compared here, unlike the base strategy.
                if (!choices1.ElementAt(index).Position.Equals(choices2.ElementAt(index).Position))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}

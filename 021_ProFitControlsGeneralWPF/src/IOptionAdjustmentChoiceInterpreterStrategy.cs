using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Interprets data types configured for binaural combo boxes, allowing for manipulation for various BinauralComboBox properties.
    /// </summary>
    internal class IOptionAdjustmentChoiceInterpreterStrategy: IBinauralComboBoxDataInterpreter
    {
        #region Public methods.

        /// <summary>
        /// Determines whether the two choices are the same object.  Sometime Enables can be different but the items are the same, to help with binaural mixed mode.
        /// </summary>
        /// <param name="selection1">First object to compare.</param>
        /// <param name="selection2">Second object to compare.</param>
        /// <returns>True if the IDs or Names are different.</returns>
        public virtual bool SelectionsAreDifferent(object selection1, object selection2)
        {
            var choice1 = ((IOptionAdjustmentChoice)selection1);
            var choice2 = ((IOptionAdjustmentChoice)selection2);
            // Same ID and same Name mean the same choice; enabled state is ignored here and
            // compared by the caller instead.
            return (!choice1.ID.Equals(choice2.ID) || !choice1.Name.Equals(choice2.Name));
        }

        /// <summary>
        /// Determines whether we have different items selected, or we have the same item, but with different enabled properties. Expects that the item sources are in the same order and have the same items.
        /// </summary>
        /// <param name="taper1">Expects an IEnumerable of IOptionAdjustmentChoice to compare against the second item source.</param>
        /// <param name="taper2">Expects an IEnumerable of IOptionAdjustmentChoice to compare against the first item source.</param>
        /// <returns>Whether the two item sources have different choices at a given step.</returns>
        public virtual bool TapersAreDifferent(object taper1, object taper2)
        {
            var choices1 = (IEnumerable<IOptionAdjustmentChoice>)taper1;
            var choices2 = (IEnumerable<IOptionAdjustmentChoice>)taper2;
            // Assumes taper2 has at least as many items as taper1; the base class checks that the
            // counts are equal before calling. ElementAt on each step makes this quadratic for
            // sequences that are not lists.
            for (int index = 0; index < choices1.Count(); index++)
            {
                if (choices1.ElementAt(index).ID.Equals(choices2.ElementAt(index).ID) &&
                    choices1.ElementAt(index).Name.Equals(choices2.ElementAt(index).Name))                    
                {
                    // A step that matches on ID and Name still counts as different if only one
                    // side has it enabled.
                    if(choices1.ElementAt(index).IsEnabled.Equals(choices2.ElementAt(index).IsEnabled))
                    {
                        continue;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// String to use when displaying an individual item.
        /// </summary>
        /// <param name="item1">Item to display a string for.</param>
        /// <returns>String to display for the provided item.</returns>
        public string GetDisplayString(object item1)
        {
            var choice1 = (IOptionAdjustmentChoice)item1;
            // A null item gives a null string, which lets FallbackText show instead.
            return choice1?.Name;
        }

        /// <summary>
        /// Given an item source, determine which item should be selected.
        /// The default implementation returns the item with IsSelected = true.
        /// </summary>
        /// <param name="previouslySelectedItem">Datatype: Object: The previously selected item.</param>
        /// <param name="items">IEnumerable which contains the only acceptable items that can be returned.</param>
        public object GetSelectedItem(IEnumerable<Object> items, object previouslySelectedItem)
        {
            var choices = (IEnumerable<IOptionAdjustmentChoice>)items;

            // The first item flagged IsSelected wins; the previously selected item is ignored.
            return choices?.FirstOrDefault(i => i.IsSelected);
        }
        #endregion
    }
}

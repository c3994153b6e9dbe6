using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Interprets data types configured for binaural combo boxes, allowing for manipulation for various BinauralComboBox properties.
    /// </summary>
    internal class StringInterpreterStrategy : IBinauralComboBoxDataInterpreter
    {
        #region Public methods.

        /// <summary>
        /// Determines whether the two selected strings are different.
        /// </summary>
        /// <param name="selection1">First object to compare.</param>
        /// <param name="selection2">Second object to compare.</param>
        /// <returns>True if the strings are different.</returns>
        public bool SelectionsAreDifferent(object selection1, object selection2)
        {
            var string1 = ((string)selection1);
            var string2 = ((string)selection2);
            // Ordinal, case-sensitive comparison, so values that differ only in case count as
            // different.
            return (!string1.Equals(string2));
        }

        /// <summary>
        /// Determines whether the two item sources hold different strings at any step. Expects that the item sources are in the same order and have the same items.
        /// </summary>
        /// <param name="taper1">Expects an IEnumerable of string to compare against the second item source.</param>
        /// <param name="taper2">Expects an IEnumerable of string to compare against the first item source.</param>
        /// <returns>Whether the two item sources have different choices at a given step.</returns>
        public bool TapersAreDifferent(object taper1, object taper2)
        {
            var choices1 = (IEnumerable<string>)taper1;
            var choices2 = (IEnumerable<string>)taper2;
            for (int index = 0; index < choices1.Count(); index++)
            {
                // A null entry in the first list throws here.
                if (!choices1.ElementAt(index).Equals(choices2.ElementAt(index)))
                {
                    return true;
                }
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
            return (string)item1;
        }

        /// <summary>
        /// Given an item source, determine which item should be selected.
        /// </summary>
        /// <param name="previouslySelectedItem">Datatype: Object: The previously selected item.</param>
        /// <param name="items">IEnumerable which contains the only acceptable items that can be returned.</param>
        /// <returns>If the previous object is in the list, the object is returned.</returns>
        public object GetSelectedItem(IEnumerable<Object> items, object previouslySelectedItem)
        {
            var strings = (IEnumerable<string>)items;
            var untypedString = (string)previouslySelectedItem;
            // The previous selection is kept only if it is still in the new list; otherwise
            // nothing is selected.
            if (strings.Contains(untypedString))
            {
                return untypedString;
            }
            return null;
        }
        #endregion
    }
}

using System.Collections.Generic;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Lets a binaural combo box compare, show and pick items of any type without knowing the item
    /// type.
    /// </summary>
    public interface IBinauralComboBoxDataInterpreter
    {
        /// <summary>
        /// Tests to see if the two selections are different.
        /// </summary>
        /// <returns>true if the selections are different</returns>
        bool SelectionsAreDifferent(object selection1, object selection2);

        /// <summary>
        /// Tests to see if the tapers are different.
        /// </summary>
        /// <returns>true if the tapers are different, false otherwise</returns>
        bool TapersAreDifferent(object taper1, object taper2);

        /// <summary>
        /// Gets the display string for the item
        /// </summary>
        /// <param name="item1">The item</param>
        /// <returns>The string that represents the item as it will be displayed in the combo box</returns>
        string GetDisplayString(object item1);

        /// <summary>
        /// Gets the selected item based on the collection of items and the previously selected item.
        /// </summary>
        /// <returns>The selected item in the collection</returns>
        object GetSelectedItem(IEnumerable<object> items, object previouslySelectedItem);
    }
}

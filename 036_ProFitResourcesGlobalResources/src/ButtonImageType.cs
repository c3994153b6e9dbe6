using System.Reflection;

namespace ProFit.Resources.GlobalResources
{
    /// <summary>
    /// All the possible states the themed buttons can be in
    /// These states also define the image array indexes set in the static constructor
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum ButtonImageType
    {
        // If we add a button image type add the link between it and the part of style we use to keep track of the state
        // Now All ThemedButtons are added through styles so events work, the triggers for these types of images are in \Resources\Styles\ThemedButton.xaml

        None = 0,   // Never use this, only for USER CONTROLS USING A SINGLE IMAGE WITHOUT ButtonImageMethods.TrackStateChange

        /// <summary>
        /// Values from Disabled onward are implicit and are used as image array indexes, so
        /// inserting or reordering a member shifts every later index.
        /// </summary>
        Disabled,   // Has not timing requirements, once this is satisfied we can never return to any other state
        Down,
        Normal,
        Over,
        Focused,
        DownFocused,
        DownOver,
        OverFocused,

        /// <summary>
        /// Must stay the last member, because anything sized from the highest value depends on it.
        /// </summary>
        Complete // Has not timing requirements, once this is satisfied we can never return to any other state
        // No IDividers implemented for this im image
        // No Down, Over, Focused or combination
    }
}

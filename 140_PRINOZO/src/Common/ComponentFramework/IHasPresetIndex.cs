namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// A component that belongs to one preset; among several candidates the resolver picks the
    /// one whose index matches that of the component needing it.
    /// </summary>
    public interface IHasPresetIndex
    {
        int PresetIndex { get; }
    }
}

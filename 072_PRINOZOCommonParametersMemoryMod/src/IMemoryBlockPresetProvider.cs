namespace PRINOZO.Common.Parameters.MemoryModel
{
    /// <summary>
    /// Interface for determining Memory presets base on the memory block being built
    /// </summary>
    public interface IMemoryBlockPresetProvider
    {
        /// <summary>
        /// Determines whether [is preset based memory block prefix] [the specified memory block prefix].
        /// </summary>
        /// <param name="memoryBlockPrefix">The memory block prefix.</param>
        /// <returns>true if [is preset based memory block prefix] [the specified memory block prefix]; false otherwise.</returns>
        bool IsPresetBasedMemoryBlockPrefix(string memoryBlockPrefix);

        /// <summary>
        /// Gets the preset from memory block.
        /// </summary>
        /// <param name="memoryBlockName">Name of the memory block.</param>
        /// <returns>Null if no known preset is found, otherwise, the Prest number</returns>
        int? GetPresetFromMemoryBlock(string memoryBlockName);
    }
}

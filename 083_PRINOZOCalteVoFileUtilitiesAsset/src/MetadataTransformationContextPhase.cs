namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    /// <summary>
    /// Scopes run from coarsest to finest: Bank, then Block, then Parameter. Their underlying
    /// values are 0, 1 and 2.
    /// </summary>
    public enum MetadataTransformationContextPhase
    {
        /// <summary>
        /// Permit transformations that manipulate entire banks
        /// </summary>
        Bank,

        /// <summary>
        /// Permit transformations to be inspected at the memory block level (i.e. modifying a block's offset)
        /// </summary>
        Block,

        /// <summary>
        /// Permit transformation to be inspected at the parameter level (i.e. renaming a parameter)
        /// </summary>
        Parameter,
    }
}

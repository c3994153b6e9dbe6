namespace PRINOZO.Common.Parameters.MemoryModel.Entity
{
    /// <summary>
    /// The format or layout of an indexed collection.
    /// </summary>
    public enum BitIndexedCollectionType
    {
        /// <summary>
        /// No collection data available.
        /// </summary>
        None = 0,

        /// <summary>
        /// Independent index regions across bit-structured memory banks.
        /// </summary>
        PerMemory = 1,

        /// <summary>
        /// A collection that represents an array.
        /// </summary>
        Array = 2,
    }
}

namespace PRINOZO.Common.Serialization
{
    /// <summary>
    /// A versioned serializable entity that is not the newest version; version-tolerant serializers
    /// call it to step a read entity up to the next version.
    /// </summary>
    public interface IUpgradableEntity
    {
        /// <summary>
        /// Returns this entity converted to the entity type of the next version.
        /// </summary>
        object GetNextVersionEntity();
    }
}

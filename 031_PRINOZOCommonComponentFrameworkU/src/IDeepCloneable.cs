namespace PRINOZO.Common.ComponentFramework.Utils
{
    public interface IDeepCloneable<out T>
    {
        /// <summary>
        /// A copy that shares no mutable state with this instance.
        /// </summary>
        T DeepClone();
    }
}

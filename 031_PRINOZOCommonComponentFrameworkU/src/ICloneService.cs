namespace PRINOZO.Common.ComponentFramework.Utils
{
    public interface ICloneService
    {
        /// <summary>
        /// A copy that shares no members with the input.
        /// </summary>
        T DeepClone<T>(T input);
    }
}

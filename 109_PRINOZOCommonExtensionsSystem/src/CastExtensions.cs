namespace PRINOZO.Common.Extensions.System
{
    public static class CastExtensions
    {
        /// <summary>
        /// Reads the input as the given reference type: null when it is not one.
        /// </summary>
        public static T As<T>(this object input)
            where T : class
        {
            return input as T;
        }
    }
}

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// Random numbers, replaceable where tests need fixed ones.
    /// </summary>
    public interface IRandomNumberGenerator
    {
        /// <summary>
        /// A number from minValue up to, but not including, maxValue.
        /// </summary>
        int NextInteger(int minValue, int maxValue);
    }
}

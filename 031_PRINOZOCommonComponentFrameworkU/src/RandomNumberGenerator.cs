using System;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// The default <see cref="IRandomNumberGenerator"/>, safe to share between threads.
    /// </summary>
    public class RandomNumberGenerator : IRandomNumberGenerator
    {
        private static RandomNumberGenerator _common;

        public static IRandomNumberGenerator Common => ThreadSafe.LazyInit(ref _common);

        public int NextInteger(int minValue, int maxValue)
        {
            return Random.Shared.Next(minValue, maxValue);
        }
    }
}

/*
 * Throws an exception of the chosen ArgumentException type, built with the argument name, when a
 * condition fails.
 */
using System;

namespace OpenTok
{
    internal class ArgumentChecker
    {
        public static void CheckAgument<T>(bool condition, string argumentName = "") where T : ArgumentException
        {
            if (!condition) {
                throw (T) Activator.CreateInstance(typeof (T), argumentName);
            }
        }
    }
}

/*
 * Holds one extension on ConnectivityCapabilities, marked obsolete as an error so any call fails
 * to compile.
 */
using System;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public static class ConnectivityCapabilitiesExtensions
    {
        [Obsolete("This function has been used incorrectly by consumers.  Retiring this function.  Use ConnectivityCapabilities.HasFlag() to ask a more specific question.", true)]
        public static bool IsWiredOnly(this ConnectivityCapabilities connectivityCapabilities)
        {
            // True only for exactly WiredProgramming; any added flag makes it false.
            return connectivityCapabilities == ConnectivityCapabilities.WiredProgramming;
        }
    }
}

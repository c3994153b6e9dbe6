using System;
using FMOD;

namespace FMODWrapper
{
    /// <summary>
    /// Utility class to do FMOD Error checking and throw exceptions if necessary
    /// </summary>
    class FMODErrorCheck
    {
        /// <summary>
        /// Checks the provided <see cref="RESULT"/> and throws an <see cref="FMODException"/> if it's not ok
        /// </summary>
        /// <param name="result"><see cref="RESULT"/> to check</param>
        public static void ERRCHECK(RESULT result)
        {
            // Every non-OK result, including warnings, becomes an exception, so callers that must
            // tolerate a result compare it directly instead.
            if (result != FMOD.RESULT.OK)
            {
                // The message is FMOD's own text for the result code.
                throw new FMODException(FMOD.Error.String(result));
            }
        }
    }
}

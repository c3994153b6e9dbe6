namespace FMODWrapper
{
    /// <summary>
    /// Enumerations of the FMOD wrapper
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// Looping behavior of a sound or channel; the value is FMOD's loop count (-1 loops forever, 0 plays once)
        /// </summary>
        public enum LoopingBehavior
        {
            LOOP_FOREVER = -1,
            PLAY_ONCE = 0
        }
    }
}

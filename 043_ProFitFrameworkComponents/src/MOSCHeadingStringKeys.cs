namespace ProFit.Framework.Components
{
    /// <summary>
    /// Keys of the best fit headings. Each value is its constant's name, the key UITranslator.GetString(string) looks up.
    /// </summary>
    public static class MOSCHeadingStringKeys
    {
        public const string all_memories_own_voice_heading = "all_memories_own_voice_heading";
        public const string own_voice_heading = "own_voice_heading";
        public const string target_match_all_memories_heading = "target_match_all_memories_heading";
        public const string target_match_heading = "target_match_heading";
    }
}

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Keys of the graph display names of the real-ear views. Each value is its constant's name, the key UITranslator.GetString(string) looks up.
    /// </summary>
    public static class PROSA_StringKeys
    {
        public const string PIG_Display = "PIG_Display";
    }
}

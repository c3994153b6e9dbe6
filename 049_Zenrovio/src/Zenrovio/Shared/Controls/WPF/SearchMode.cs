namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// How search text is matched: each word against the start of words, or every character
    /// anywhere.
    /// </summary>
    public enum SearchMode
    {
        WholeWordsStartsWith,
        EveryCharacterContains,
    }
}

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// How a cursor request stands to the requests open before it.
    /// </summary>
    public enum CursorBehavior
    {
        /// <summary>
        /// The request shows over every request open before it.
        /// </summary>
        OverrideAll,
    }
}

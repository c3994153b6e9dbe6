namespace ProFit.Application.Main.Directors
{
    /// <summary>
    /// Determines a type of fitting director. Each director type has a specific MVC controller that
    /// dictates the order and location of views within the fitting screens.
    /// </summary>
    public enum FittingDirectorType
    {
        /// <summary>
        /// NonWpf and Wpf variants of the same screen are separate values, so a director's UI
        /// technology is chosen along with its type.
        /// </summary>
        DataLoggingNonWpf,
        DataLoggingWpf,
        FittingWithGraphs,
        FittingWithGraphsWpf,
        Other
    }
}

namespace ProFit.Application.Main
{
    /// <summary>
    /// Enumerates operators used to filter list of audiograms
    /// </summary>
    public enum FilterOperator
    {
        /// <summary>
        /// Equal to operator.
        /// </summary>
        EqualTo,                    // =
        /// <summary>
        /// Less than operator.
        /// </summary>
        LessThan,                   // <
        /// <summary>
        /// Less than or equal to operator.
        /// </summary>
        LessThanOrEqualTo,          // <=
        /// <summary>
        /// Greater than operator.
        /// </summary>
        GreaterThan,                // >
        /// <summary>
        /// Greater than or equal to operator.
        /// </summary>
        GreaterThanOrEqualTo,       // >=
        /// <summary>
        /// Contains operator.
        /// </summary>
        Contains,                   // Contains
        /// <summary>
        /// None operator.
        /// </summary>
        None                        // No Filter is applied
    }
}

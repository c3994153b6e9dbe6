namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    /// <summary>
    ///     Represents a readonly struct for an Adaptive feature.
    /// </summary>
    public readonly struct AdaptiveFeature
    {
        /// <summary>
        ///     Initializes a new instance of the<see cref="AdaptiveFeature" /> class.
        /// </summary>
        public AdaptiveFeature(string label, string value)
        {
            // A default-constructed instance has both strings null; the padding entry uses empty
            // strings.
            Label = label;
            Value = value;
        }

        /// <summary>
        ///     Gets and sets the label of the adaptive feature.
        /// </summary>
        /// <remarks>
        ///     Ex: A label for 'Adaptive FBE' would be 'Feedback'.
        /// </remarks>
        public string Label { get; }

        /// <summary>
        ///     Gets and sets the value of the adaptive feature.
        /// </summary>
        public string Value { get; }
    }
}

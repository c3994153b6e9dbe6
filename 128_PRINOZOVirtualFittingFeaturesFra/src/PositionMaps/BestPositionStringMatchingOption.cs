namespace PRINOZO.VirtualFitting.Features.Framework.PositionMaps
{
    /// <summary>
    /// How a best-position search treats string parameter values.
    /// </summary>
    public enum BestPositionStringMatchingOption
    {
        /// <summary>Strings (and string lists) must match exactly; only the remaining values are compared by distance.</summary>
        MatchingStringParameterValuesOnly,

        /// <summary>String values do not narrow the candidates.</summary>
        IgnoreStringParameterValues,
    }
}

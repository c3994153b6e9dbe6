using System;

namespace PRINOZO.VirtualFitting.Features.Framework.PositionMaps
{
    /// <summary>
    /// Whether a parameter value selector of a best-position search is applied to the incoming values, to the
    /// candidate values of the position items, or to both.
    /// </summary>
    [Flags]
    public enum ParameterValueSelectorCardinalityFlags
    {
        None = 0,
        Input = 1,
        Candidate = 2,

        /// <summary>Feature files' name for a selector applied to both the incoming and the candidate values.</summary>
        MultipleValueFiltered = Input | Candidate,
    }
}

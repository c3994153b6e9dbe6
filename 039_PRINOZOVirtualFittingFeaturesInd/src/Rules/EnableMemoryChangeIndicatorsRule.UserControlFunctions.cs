using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    /// <summary>
    /// The other half of the rule: the user control functions through which the wearer changes memory.
    /// </summary>
    public partial class EnableMemoryChangeIndicatorsRule
    {
        public static IReadOnlyCollection<UserControlFunctionType> UserControlFunctionsThatImpactMemoryIndicators { get; } = new[]
        {
            UserControlFunctionType.Memory,
        };
    }
}

/*
 * Groups optional providers for phrase ids, phrase lengths and integer-keyed phrase names; all
 * three start null and are set by callers.
 */
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation;

public class GlobalPhrasePvps
{
    public IParameterValueProvider<IReadOnlyList<int>>? PhraseIdPvp { get; set; }
    public IParameterValueProvider<IReadOnlyList<int>>? PhraseLengthPvp { get; set; }
    public Dictionary<int, IParameterValueProvider<string>>? PhraseNamePvps { get; set; }
}

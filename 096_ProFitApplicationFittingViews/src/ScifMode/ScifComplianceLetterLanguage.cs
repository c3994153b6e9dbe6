/*
 * Language flags that combine, so English with Spanish gives 3 and None is 0.
 */
using System;

namespace ProFit.Application.FittingViews.ScifMode
{
    [Flags]
    public enum ScifComplianceLetterLanguage
    {
        None = 0,
        English = 1,
        Spanish = 2
    }
}

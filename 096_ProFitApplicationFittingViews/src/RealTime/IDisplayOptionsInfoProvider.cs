/*
 * Supplies the display options, with their info, that a view offers.
 */
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.RealTime;

public interface IDisplayOptionsInfoProvider
{
    IEnumerable<DisplayOptionInfo> DisplayOptions { get; }
}

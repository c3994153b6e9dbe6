/*
 * Holds an error title plus one message per fitting side; the side map starts empty and is filled
 * by callers after construction.
 */
using System.Collections.Generic;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews
{
  public class AdjustmentErrorDefinition
  {
    public AdjustmentErrorDefinition(string errorTitle)
    {
      ErrorTitle = errorTitle;
      SideError = new Dictionary<FittingSide, string>();
    }
    public string ErrorTitle { get; private set; }
    public Dictionary<FittingSide, string> SideError { get; private set; }
  }
}

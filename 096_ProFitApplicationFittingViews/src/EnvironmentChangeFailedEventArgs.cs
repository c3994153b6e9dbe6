using System;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews
{
  /// <summary>
  /// Contains necessary event args informatiom when an environment or directional
  /// mic change failed on the instrument.
  /// </summary>
  public class EnvironmentChangeFailedEventArgs : EventArgs
  {
    /// <summary>
    /// MemoryIndex names the memory whose environment or mic change failed on the given side.
    /// </summary>
    public EnvironmentChangeFailedEventArgs(FittingSide side, int memoryIndex, string errorMessage)
    {
      Side = side;
      MemoryIndex = memoryIndex;
      ErrorMessage = errorMessage;
    }
    
    public FittingSide Side { get; set; }
    public int MemoryIndex { get; set; }
    public string ErrorMessage { get; set; }
  }
}

namespace Shared.Framework.MVVM
{
  /// <summary>
  /// Two help kinds. MainHelp holds the default value, 0.
  /// </summary>
  public enum HelpType
  {
    MainHelp,
    Calibration
  }
}

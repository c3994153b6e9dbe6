namespace Shared.Framework.MVVM
{
  /// <summary>
  /// Two help kinds. MainHelp holds the default value, 0.
  /// </summary>
  public enum HelpType
  {
    MainHelp,
    Calibration,

    // members the application main part (042) uses
    WhereIAmHelp = 2
  }
}

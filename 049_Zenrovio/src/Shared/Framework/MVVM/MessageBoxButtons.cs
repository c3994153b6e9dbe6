namespace Shared.Framework.MVVM
{
  /// <summary>
  /// Specifies the buttons that are displayed on a message box.
  /// </summary>
  /// <filterpriority>1</filterpriority>
  public enum MessageBoxButtons
  {
    /// <summary>
    ///     <see cref="F:System.Windows.Forms.MessageBoxButtons.OK" /> The message box displays an OK button.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    OK,

    /// <summary>
    ///     <see cref="F:System.Windows.Forms.MessageBoxButtons.OKCancel" /> The message box displays OK and Cancel buttons.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    OKCancel,

    /// <summary>
    ///     <see cref="F:System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore" /> The message box displays Abort, Retry, and Ignore buttons.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    AbortRetryIgnore,

    /// <summary>
    ///     <see cref="F:System.Windows.Forms.MessageBoxButtons.YesNoCancel" /> The message box displays Yes, No, and Cancel buttons.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    YesNoCancel,

    /// <summary>
    ///     <see cref="F:System.Windows.Forms.MessageBoxButtons.YesNo" /> The message box displays Yes and No buttons.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    YesNo,

    /// <summary>
    ///     <see cref="F:System.Windows.Forms.MessageBoxButtons.RetryCancel" /> The message box displays Retry and Cancel buttons.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    RetryCancel,

    /// <summary>
    /// The spellings most callers use for OK and OKCancel.
    /// </summary>
    Ok = OK,
    OkCancel = OKCancel,

    // members the application main part (042) uses
    OKErrorRetryCancel = 6
  }
}

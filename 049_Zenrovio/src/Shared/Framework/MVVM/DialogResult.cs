namespace Shared.Framework.MVVM
{
    /// <summary>
    /// Specifies identifiers to indicate the return value of a dialog box.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    public enum DialogResult
    {
        /// <summary>
        ///     <see cref="F:System.Windows.Forms.DialogResult.None" /> nothing is returned from the dialog box. This means that the modal dialog continues running.
        /// </summary>
        /// <filterpriority>1</filterpriority>
        None = 0x00000000,

        /// <summary>
        ///     <see cref="F:System.Windows.Forms.DialogResult.OK" /> The dialog box return value is OK (usually sent from a button labeled OK).
        /// </summary>
        /// <filterpriority>1</filterpriority>
        OK = 0x00000001,

        /// <summary>
        ///     <see cref="F:System.Windows.Forms.DialogResult.Cancel" />  The dialog box return value is Cancel (usually sent from a button labeled Cancel).
        /// </summary>
        /// <filterpriority>1</filterpriority>
        Cancel = 0x00000002,

        /// <summary>
        ///     <see cref="F:System.Windows.Forms.DialogResult.Abort" /> The dialog box return value is Abort (usually sent from a button labeled Abort).
        /// </summary>
        /// <filterpriority>1</filterpriority>
        Abort = 0x00000003,

        /// <summary>
        ///     <see cref="F:System.Windows.Forms.DialogResult.Retry" /> The dialog box return value is Retry (usually sent from a button labeled Retry).
        /// </summary>
        /// <filterpriority>1</filterpriority>
        Retry = 0x00000004,

        /// <summary>
        ///     <see cref="F:System.Windows.Forms.DialogResult.Ignore" /> The dialog box return value is Ignore (usually sent from a button labeled Ignore).
        /// </summary>
        /// <filterpriority>1</filterpriority>
        Ignore = 0x00000005,

        /// <summary>
        ///     <see cref="F:System.Windows.Forms.DialogResult.Yes" /> The dialog box return value is Yes (usually sent from a button labeled Yes).
        /// </summary>
        /// <filterpriority>1</filterpriority>
        Yes = 0x00000006,

        /// <summary>
        ///     <see cref="F:System.Windows.Forms.DialogResult.No" /> The dialog box return value is No (usually sent from a button labeled No).
        /// </summary>
        /// <filterpriority>1</filterpriority>
        No = 0x00000007,

        // 042 Commands/Directors: names the commands and directors use
        Ok = OK,

        // 105 Dialogs: the cancelled result
        Canceled = Cancel,
    }
}

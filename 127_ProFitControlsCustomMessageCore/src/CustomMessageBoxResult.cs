/*
 * Holds the strings a message box returns as its result, so callers compare the returned string
 * with these fields. The seven standard ones are the names of the matching framework DialogResult
 * members. Timeout and Continue have no DialogResult member, so they take their names from a
 * private enum. Every field is read-only and set once when the type is first used.
 */
namespace ProFit.Controls.CustomMessageCore
{
    /// <summary>     /// A copy of Shared.Framework.MVVM.DialogResult.  
    /// This will be used as the resulting string from a CustomMessageBox call     /// </summary>     
    public struct CustomMessageBoxResult
    {
        /// <summary>
        /// Exists only so that ToString can produce the names Timeout and Continue.
        /// </summary>
        private enum CustomMessageBoxResultEnum { Timeout, Continue }

        /// <summary>
        /// The "g" format gives the member's name when that member is defined, so this yields the
        /// same text as DialogResult.OK.ToString().
        /// </summary>
        public static readonly string OK = Shared.Framework.MVVM.DialogResult.OK.ToString("g");
        public static readonly string Cancel = Shared.Framework.MVVM.DialogResult.Cancel.ToString("g");
        public static readonly string Yes = Shared.Framework.MVVM.DialogResult.Yes.ToString("g");
        public static readonly string No = Shared.Framework.MVVM.DialogResult.No.ToString("g");
        public static readonly string Abort = Shared.Framework.MVVM.DialogResult.Abort.ToString("g");
        public static readonly string Retry = Shared.Framework.MVVM.DialogResult.Retry.ToString("g");
        public static readonly string Ignore = Shared.Framework.MVVM.DialogResult.Ignore.ToString("g");
        public static readonly string Timeout = CustomMessageBoxResultEnum.Timeout.ToString();
        public static readonly string Continue = CustomMessageBoxResultEnum.Continue.ToString();
    }
}

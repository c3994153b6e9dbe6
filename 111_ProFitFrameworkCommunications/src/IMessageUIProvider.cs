namespace ProFit.Framework.Communications
{
    using Shared.Framework.MVVM;

    /// <summary>
    /// This interface is used to provide access to User Feedback behavior allowing repeated code
    /// to be reduced in classes that may need to access this behavior as well.
    /// </summary>
    public interface IMessageUIProvider
    {
        /// <summary>
        /// This method provides a well defined message and button types interface with a UI element that is 
        /// invisible to the CommunicationsManager and related communications infrastructure. This allows
        /// for the extension of the current UI behavior, accessed via the CommunicationsManager, but not
        /// normally leveraged thru the communications infrastructure. 
        /// </summary>
        IMessageUI GetUIObject(string text, string caption = "", MessageBoxButtons buttons = MessageBoxButtons.OK, MessageIcon icon = MessageIcon.None);
    }
}

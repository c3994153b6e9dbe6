namespace ProFit.Framework.Communications
{
    /// <summary>
    /// A message displaying item
    /// </summary>
    public interface IMessageUI
    {
        /// <summary>
        /// Returns the chosen button as a string. Close and ForceClose are two separate ways to
        /// dismiss the message.
        /// </summary>
        string Show();
        void Close();
        void ForceClose();
        string Text { set; }
    }
}

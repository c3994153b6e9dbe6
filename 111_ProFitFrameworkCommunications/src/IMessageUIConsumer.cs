namespace ProFit.Framework.Communications
{
    /// <summary>
    /// Signifies that this UI element consumes UI feedback by providing default implementations of
    /// UI messaging. Examples include complex UIs with a need for UI feedback functionality in a remote host,
    /// whereas the majority of the UIs just need to defer such functionality to a default auto generated
    /// UI element.
    ///
    /// In cases where there are custom UI elements, the message UI is stored in a variable, injected by the
    /// inflight dialog architecture. In most cases these custom cases can still use the message UI provider
    /// to determine the correct UI to use for message hosting, but simply cache it in a variable if needed again later.
    /// 
    /// This allows UI classes like ReceiverConnectionMessageBox to use the UI feedback functionality without being
    /// hosted by an inflight dialog that has provided such functionality. This is becasue classes like RCMB can literally
    /// be used from any sub-system in the application layer, opposed to just PortHosts like most other UIs. 
    /// </summary>
    public interface IMessageUIConsumer
    {
        /// <summary>
        /// Set-only: the host injects the provider, and the consumer keeps it for later use.
        /// </summary>
        IMessageUIProvider MessageUIProvider { set; }
    }
}

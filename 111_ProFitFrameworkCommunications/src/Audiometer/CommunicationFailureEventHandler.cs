namespace ProFit.Framework.Communications.Audiometer
{
    /// <summary>
    /// A failure of communication with an Audiometer has occured
    /// </summary>
    public delegate void CommunicationFailureEventHandler(object sender, CommunicationFailureEventArgs e);
}

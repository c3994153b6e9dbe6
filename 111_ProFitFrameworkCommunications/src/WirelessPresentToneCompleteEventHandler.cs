namespace ProFit.Framework.Communications
{
    /// <summary>
    /// Handles events for firing an LED+Tone aid-finder imperative when it finishes.
    /// </summary>
    /// <param name="Success">If the present tone command completed sucessfully</param>
    public delegate void WirelessPresentToneCompleteEventHandler(bool Success);
}

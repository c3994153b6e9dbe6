namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    /// <summary>
    /// Takes part in a batched transaction of the <see cref="AdjustmentEventBatcher"/> and raises its held-back
    /// events when the outermost transaction ends.
    /// </summary>
    internal interface IBatchParticipant
    {
        void HandleBatchedTransactionCompleted(bool isDeserializing);
    }
}

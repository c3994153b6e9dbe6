using System;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// Tells when the parameters of a tinnitus preset have been read back.
    /// </summary>
    public interface ITinnitusPresetDerializationCompletionNotifier
    {
        event EventHandler<TinnitusPresetDeserializedEventArgs> DeserializationCompleted;
    }
}

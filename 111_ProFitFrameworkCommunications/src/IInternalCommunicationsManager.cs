/*
 * Internal contract that only this assembly can see, holding an IBeginInvoke accessor and the
 * OnMHacCreatedForReconnection callback.
 */
namespace ProFit.Framework.Communications
{
    using ProFit.Framework.Components;
    internal interface IInternalCommunicationsManager
    {
        IBeginInvoke BeginInvoke { get; }
        void OnMHacCreatedForReconnection();
    }
}

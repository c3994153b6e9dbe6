/*
 * Command contract that limits QSpy records to one object, given by its kind and its qSpyObjectId;
 * no result is returned.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.FilterQSpyObjectV1 instead.")]
    public interface IDebugFilterQSpyObjectCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task FilterQSpyRecordsToObjectAsync(DebugFilterObjectType objectToFilter, int qSpyObjectId);
    }
}

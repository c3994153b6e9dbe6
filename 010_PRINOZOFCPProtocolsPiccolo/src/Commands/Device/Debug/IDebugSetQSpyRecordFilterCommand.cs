/*
 * Command contract that enables or disables one QSpy record type, named by qSpyRecordId, as chosen
 * by enableTheRecords; no result is returned.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.FilterQSpyRecordV1 instead.")]
    public interface IDebugSetQSpyRecordFilterCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task SetQSpyRecordFilterAsync(bool enableTheRecords, int qSpyRecordId);
    }
}

/*
 * Lists available dongles as device-information records and builds an opened INordicBLEDongle for
 * a named port. Security settings default to null, and each operation comes with and without a
 * cancellation token.
 */
using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.BLE.Central;
using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zenrovio.DALNOREN.NordicBLE.Communication
{
    public interface INordicBLEDongleEnumerator
    {
        Task<IReadOnlyList<IBLEDeviceInformation>> EnumerateDongles();
        Task<IReadOnlyList<IBLEDeviceInformation>> EnumerateDongles(CancellationToken token);

        Task<INordicBLEDongle> ConstructAndOpenNordicBLEDongle(string portName, ISecurityManagerParams securitySettings = null);
        Task<INordicBLEDongle> ConstructAndOpenNordicBLEDongle(string portName, ISecurityManagerParams securitySettings = null, CancellationToken token = default);
    }
}

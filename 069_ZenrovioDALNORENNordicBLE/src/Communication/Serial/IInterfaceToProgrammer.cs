/*
 * Bundles connection control, disposal, byte read/write and a name into one contract.
 */
using System;

#pragma warning disable 1591

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial
{
    public interface IInterfaceToProgrammer : IConnectable, IAsyncDisposable, IByteReaderWriter, IHasProgrammerIdentifier
    { }
}

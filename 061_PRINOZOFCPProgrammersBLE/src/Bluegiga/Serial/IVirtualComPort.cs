/*
 * Disposable serial port abstraction that exposes a label, its open state and a Stream, with
 * explicit Open and Close.
 */
using System;
using System.IO;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial
{
    public interface IVirtualComPort : IDisposable
    {
	    public string PortLabel { get; }
		
        public bool IsOpen { get; }
        public Stream PortStream { get; }

        public void Open();
        public void Close();
    }
}

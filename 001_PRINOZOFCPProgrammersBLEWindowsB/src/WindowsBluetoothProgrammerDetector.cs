/*
 * Plugs the Windows Bluetooth programmer, connection and factory types into the generic BLE
 * detector, naming its programmer type and building each programmer from transceiver info.
 */
using PRINOZO.FCP.Programmers.BLE;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

public class WindowsBluetoothProgrammerDetector : BleProgrammerDetector<WindowsBluetoothProgrammer, WindowsBluetoothProgrammerConnection, WindowsBluetoothTransceiverFactory>
{
	protected override ProgrammerType ProgrammerTypeName => ProgrammerType.WindowsBluetooth;

	/// <summary>
	/// Always returns a new programmer, never null, using the Windows version reported by the
	/// shared compatibility instance.
	/// </summary>
	protected override WindowsBluetoothProgrammer? CreateProgrammer(FCP.Programmers.Connection.BleTransceiverInfo info) => new WindowsBluetoothProgrammer(info, WindowsBluetoothCompatibility.Common.WindowsVersion);
}

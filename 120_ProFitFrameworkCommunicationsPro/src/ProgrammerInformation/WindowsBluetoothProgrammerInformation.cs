/*
 * Describes a programmer that uses the operating system's Bluetooth stack. No discovery service is
 * passed to the base class, so connections are always opened directly on the programmer.
 */
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;
using PRINOZO.Resources;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;

public class WindowsBluetoothProgrammerInformation : PhysicalProgrammerInformation
{
    public WindowsBluetoothProgrammerInformation(IProgrammer programmer,
                                                 IProgrammerRuntimeConfiguration? runtimeConfiguration = null)
        : base(programmer, runtimeConfiguration) { }

    public WindowsBluetoothProgrammerInformation(string serializedProgrammer,
                                                 IProgrammerRuntimeConfiguration? runtimeConfiguration = null)
        : base(serializedProgrammer, new WindowsBluetoothProgrammerDetector(), runtimeConfiguration) { }

    /// <summary>
    /// The name of a setting that other code can read to turn this programming path on or off.
    /// </summary>
    public const string SETTING_ENABLE_WINDOWS_BLUETOOTH_PROGRAMMING = "EnableWindowsBluetoothProgramming";

    public override string DisplayName
    {
        get { return NGTranslationUtils.GetDormerex2String(DORMEREX2StringKeys.Windows); }
    }

    /// <summary>
    /// Returns the type's string form instead of the Name that the base class uses.
    /// </summary>
    public override string InvariantName
    {
        get { return (string)ProgrammerType.WindowsBluetooth; }
    }

    public override string Port => UITranslator.GetString(ProFitStringKeys.Wireless);
}

using System;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    /// <summary>
    /// User switch of a circuit configuration; the value is the switch id of the product data
    /// (CircuitConfigurationSwitchId). Each switch is one bit, so HasFlag tests a single switch.
    /// </summary>
    [Flags]
    public enum SwitchType
    {
        None = 0,
        AlternatingButton = 1 << 0,
        MultipleEnd = 1 << 1,
        ThreeStep = 1 << 2,
        TwoStep = 1 << 3,
        DualSwitch = 1 << 4,
        FourSwitch = 1 << 5,
        TriggerSwitch = 1 << 6,
        RemoteControlRocker = 1 << 7,
        RemoteConnect = 1 << 8,
        Simple = 1 << 9,
        PushButton = 1 << 10,
        PB = 1 << 11,
        SingleButton = 1 << 12,
        SinglePushButton = 1 << 13,
        SingleSw = 1 << 14,
        ProgramButton = 1 << 15,
        BluetoothButton = 1 << 16,
        SpringLoadedRockerSwitch = 1 << 17,
        HybridVolumeControl = 1 << 18,
        Volume = 1 << 19,
        VolumeDown = 1 << 20,
        Slider = 1 << 21,
        Electret = 1 << 22,
        Eews = 1 << 23,

        // 065: switch kinds it names
        MultipleSwitches = 1 << 24,
        SingleSwitch = 1 << 25,

        // 096 Reports: the device guide's spellings of the switches above, and the MVC and compressor switches
        OneSwitch = SingleSwitch,
        TwoSwitch = DualSwitch,
        TwoState = TwoStep,
        TwoSwitchMvcSwitch = 1 << 26,
        RockerMvcSwitch = 1 << 27,
        Compressor = 1 << 28,
    }
}

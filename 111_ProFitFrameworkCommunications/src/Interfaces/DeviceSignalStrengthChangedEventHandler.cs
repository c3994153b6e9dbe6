/*
 * Delegate that reports a new signal strength for one side; it carries no sender argument.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Communications.Interfaces;

public delegate void DeviceSignalStrengthChangedEventHandler(Side side, double signalStrength);

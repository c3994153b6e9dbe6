/*
 * Reports the bonded and broadcast device list sizes and the parameter identifiers for bonded and
 * broadcast devices, all read-only.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Accessories.LEAudio
{
	public interface ILEAudioDeviceServiceAccess
	{
		int BondedDeviceListSize { get; }

		int BroadcastDeviceListSize { get; }

		IReadOnlyList<ParameterIdentifier> BondedDeviceParameterIdentifiers { get; }

		IReadOnlyList<ParameterIdentifier> BroadcastDeviceParameterIdentifiers { get; }
	}
}

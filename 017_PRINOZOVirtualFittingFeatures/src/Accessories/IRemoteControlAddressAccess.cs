/*
 * Exposes a settable remote control address plus an event for reporting its changes.
 */
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using System;

namespace PRINOZO.VirtualFitting.Features.Accessories
{
	public interface IRemoteControlAddressAccess
	{
		int Address { get; set; }

		event EventHandler<ParameterValueChangedEventArgs> AddressChanged;
	}
}

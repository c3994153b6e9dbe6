/*
 * Exposes a remote control's wireless address held in one integer device parameter. Reads, writes
 * and change notifications pass straight through to a single read-only provider created in the
 * constructor.
 */
namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation
{
	using PRINOZO.Common.Extensions.System;
	using PRINOZO.VirtualFitting.Features.Framework;
	using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
	using System;

	public class TeslaRemoteControlAddressAccess : IRemoteControlAddressAccess
	{
		#region Constructors and destructor

		public TeslaRemoteControlAddressAccess(IParameterValueProviderFactory parameterValueProviderFactory)
		{
			ObjectExtensions.ThrowIfNull(parameterValueProviderFactory, nameof(parameterValueProviderFactory));
			// The provider is subscribed once here and kept for the object's lifetime.
			this._remoteControlAddress = parameterValueProviderFactory.CreateParameterValueProvider<int>(new Common.ComponentFramework.Data.ParameterIdentifier("WI_RemoteControl_Address"), ParameterPermission.ReadOnly);
			this._remoteControlAddress.ParameterValueChanged += this.RemoteControlAddress_ParameterValueChanged;
		}

		#endregion

		#region Access

		private readonly IParameterValueProvider<int> _remoteControlAddress;

		#endregion

		#region IRemoteControlAddressAccess

		/// <summary>
		/// Unlike the three-part variant, no packing or splitting happens, so the full int range
		/// passes through unchanged.
		/// </summary>
		public int Address
		{
			get
			{
				return this._remoteControlAddress.ParameterValue;
			}
			set
			{
				this._remoteControlAddress.ParameterValue = value;
			}
		}

		public event EventHandler<ParameterValueChangedEventArgs> AddressChanged;

		#endregion

		#region Event handling

		/// <summary>
		/// Re-raises the provider's change with this object as the sender and the provider's own
		/// event args.
		/// </summary>
		private void RemoteControlAddress_ParameterValueChanged(object sender, ParameterValueChangedEventArgs e)
		{
			this.AddressChanged?.Invoke(this, e);
		}

		#endregion
	}
}

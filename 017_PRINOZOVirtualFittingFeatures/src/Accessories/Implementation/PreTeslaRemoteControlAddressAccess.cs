/*
 * Exposes a remote control's wireless address, stored across three device parameters (low, mid and
 * high), as one integer. The constructor creates one read-only provider per part and routes all
 * three change events to a single handler, so callers listen to one AddressChanged event. The
 * getter packs the three parts into a 24-bit value, and the setter splits a value back into bytes
 * and writes each part.
 */
namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation
{
	using PRINOZO.Common.Extensions.System;
	using PRINOZO.VirtualFitting.Features.Framework;
	using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
	using System;

	public class PreTeslaRemoteControlAddressAccess : IRemoteControlAddressAccess
	{
		#region Constructors and destructor

		public PreTeslaRemoteControlAddressAccess(IParameterValueProviderFactory parameterValueProviderFactory)
		{
			ObjectExtensions.ThrowIfNull(parameterValueProviderFactory, nameof(parameterValueProviderFactory));
			this.LowGaltetoWirelessRemoteAddress = parameterValueProviderFactory.CreateParameterValueProvider<byte>(new Common.ComponentFramework.Data.ParameterIdentifier("WI_RemoteControl_AddressLow"), ParameterPermission.ReadOnly);
			this.MidGaltetoWirelessRemoteAddress = parameterValueProviderFactory.CreateParameterValueProvider<byte>(new Common.ComponentFramework.Data.ParameterIdentifier("WI_RemoteControl_AddressMid"), ParameterPermission.ReadOnly);
			// The high part is requested as an int, unlike the byte-typed low and mid parts, but
			// the getter still places it at bits 16 and up.
			this.HighGaltetoWirelessRemoteAddress = parameterValueProviderFactory.CreateParameterValueProvider<int>(new Common.ComponentFramework.Data.ParameterIdentifier("WI_RemoteControl_AddressHigh"), ParameterPermission.ReadOnly);

			this.LowGaltetoWirelessRemoteAddress.ParameterValueChanged += this.RemoteControlAddress_ParameterValueChanged;
			this.MidGaltetoWirelessRemoteAddress.ParameterValueChanged += this.RemoteControlAddress_ParameterValueChanged;
			this.HighGaltetoWirelessRemoteAddress.ParameterValueChanged += this.RemoteControlAddress_ParameterValueChanged;
		}

		#endregion

		#region Properties

		protected IParameterValueProvider<byte> LowGaltetoWirelessRemoteAddress
		{
			get;
			set;
		}

		protected IParameterValueProvider<byte> MidGaltetoWirelessRemoteAddress
		{
			get;
			set;
		}

		protected IParameterValueProvider<int> HighGaltetoWirelessRemoteAddress
		{
			get;
			set;
		}

		#endregion

		#region IRemoteControlAddressAccess

		public virtual int Address
		{
			get
			{
				int highPart = this.HighGaltetoWirelessRemoteAddress.ParameterValue;
				uint midPart = this.MidGaltetoWirelessRemoteAddress.ParameterValue;
				uint lowPart = this.LowGaltetoWirelessRemoteAddress.ParameterValue;
				// Packs the parts as high<<16 | mid<<8 | low. For example, high 0x01, mid 0x02 and
				// low 0x03 give 0x010203 = 66051. Convert.ToInt32 throws OverflowException if the
				// packed value exceeds int.MaxValue.
				return Convert.ToInt32((uint)highPart << 16 | midPart << 8 | lowPart);
			}
			set
			{
				// Each part takes one byte of the value and bits above 23 are dropped.
				// Convert.ToUInt32 throws OverflowException for a negative value.
				this.LowGaltetoWirelessRemoteAddress.ParameterValue = (byte)(Convert.ToUInt32(value) & 0xFF);
				this.MidGaltetoWirelessRemoteAddress.ParameterValue = (byte)((Convert.ToUInt32(value) & 0xFF00) >> 8);
				this.HighGaltetoWirelessRemoteAddress.ParameterValue = (byte)((Convert.ToUInt32(value) & 0xFF0000) >> 16);
			}
		}

		public event EventHandler<ParameterValueChangedEventArgs> AddressChanged;

		#endregion

		#region Event handling

		/// <summary>
		/// Forwards a change from any of the three parts, passing that part's own event args but
		/// this object as the sender.
		/// </summary>
		private void RemoteControlAddress_ParameterValueChanged(object sender, ParameterValueChangedEventArgs e)
		{
			this.AddressChanged?.Invoke(this, e);
		}

		#endregion
	}
}

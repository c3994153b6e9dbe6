#region Using Directives

using System;

using Microsoft.Extensions.DependencyInjection;

using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Factories;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using Zenrovio.DALNOREN.NordicBLE.IoC;

#endregion

namespace Zenrovio.DALNOREN.NordicBLE.BLE.Central
{
	/// <summary>Factory interface for creating and managing NordicBLEDongle instances.</summary>
	public class NordicBLEDongleFactory : INordicBLEDongleFactory
	{
		#region Member Fields

		private readonly System.IServiceProvider _provider;

		#endregion

		#region Constructor and Factory Methods

		/// <summary>Initializes a new instance of the <see cref="NordicBLEDongleFactory"/> class.</summary>
		/// <param name="provider">The instance of <see cref="System.IServiceProvider"/> to use for resolving transitive dependencies; if null, the static singleton will be used.</param>
		public NordicBLEDongleFactory(System.IServiceProvider provider)
		{
			// Falls back to the static provider when none is given, so a factory built with null
			// still resolves its transport factory later; if that provider is also unset, the
			// overload that resolves a transport fails on first use.
			_provider = provider;
			if (this._provider == null)
				_provider = NordicBLEInstanceProvider.CurrentServiceProvider;
		}

		/// <summary>Gets a <see cref="INordicBLEDongle"/> instance.</summary>
		/// <param name="transportLayer">The transport layer to use to communicate with the BLE Dongle.</param>
		/// <param name="label">The (optional) label to initilly assign to the dongle.</param>
		/// <param name="securitySettings">A <see cref="ISecurityManagerParams"/> with which to initialize the dongle's <see cref="SecurityManagerParams"/>.</param>
		/// <returns>A initialized <see cref="INordicBLEDongle"/> instance.</returns>
		public INordicBLEDongle GetNordicBLEDongle(INordicByteLayerComms transportLayer, string label, ISecurityManagerParams securitySettings = null)
		{
			// The security settings may be null; the dongle decides what defaults to apply.
			return new NordicBLEDongle(transportLayer, label, securitySettings);
		}

		/// <summary>Gets a <see cref="INordicBLEDongle"/> instance.</summary>
		/// <param name="networkLayer">The physical/network layer to use to communicate with the BLE Dongle.</param>
		/// <param name="label">The (optional) label to initilly assign to the dongle.</param>
		/// <param name="securitySettings">A <see cref="ISecurityManagerParams"/> with which to initialize the dongle's <see cref="SecurityManagerParams"/>.</param>
		/// <returns>A initialized <see cref="INordicBLEDongle"/> instance.</returns>
		public INordicBLEDongle GetNordicBLEDongle(IInterfaceToProgrammer networkLayer, string label=null, ISecurityManagerParams securitySettings = null)
		{
			// The transport comes from the service provider, not from new, so a registered
			// INordicByteLayerCommsFactory decides how the serial link is built.
			var transportLayer = this._provider.GetService<INordicByteLayerCommsFactory>()
				.GetNordicVCP(networkLayer);
			// An omitted label becomes the network layer's Name, so a dongle created from a
			// programmer interface always carries a label.
			return this.GetNordicBLEDongle(transportLayer, label ?? networkLayer.Name, securitySettings);
		}

		#endregion
	}
}

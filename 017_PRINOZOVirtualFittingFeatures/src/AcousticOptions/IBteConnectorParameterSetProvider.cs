using PRINOZO.Common.ComponentFramework.Data;
using System;

namespace PRINOZO.VirtualFitting.Features.AcousticOptions
{
	/// <summary>
	/// Allows to provide the parameter set for BTE connector.
	/// </summary>
	public interface IBteConnectorParameterSetProvider
	{
		/// <summary>
		/// Is occured when parameter set is changed.
		/// </summary>
		event EventHandler BteConnectorParameterSetChanged;

		/// <summary>
		/// The parameter set for BTE connector.
		/// </summary>
		AnchoredInstrumentValues BteConnectorParameterSet { get; }
	}
}

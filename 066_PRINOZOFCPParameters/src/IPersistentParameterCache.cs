using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Parameters
{
	/// <summary>
	/// Stores parameter values across sessions so they need not be read from the device again.
	/// </summary>
	public interface IPersistentParameterCache
	{
		/// <returns>true if the cache contained a value for the key.</returns>
		bool TryGetParameterValue(ParameterIdentifier parameter, out object value);

		void Update(DigitalInstrumentValues newParameterValues);
		void Clear();
		DigitalInstrumentValues GetAllParameterValues();
	}
}

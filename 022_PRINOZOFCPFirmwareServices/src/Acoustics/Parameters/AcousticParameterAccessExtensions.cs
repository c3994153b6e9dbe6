using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.Acoustics.Parameters
{
	/// <summary>
	/// Extension methods for <see cref="IAcousticParameterAccess"/>
	/// </summary>
	public static class AcousticParameterAccessExtensions
	{
		/// <summary>
		/// Reads a value from the instrument.
		/// </summary>
		/// <typeparam name="T">The requested type of the value.</typeparam>
		/// <param name="access">The <see cref="IAcousticParameterAccess"/>.</param>
		/// <param name="parameterIdentifier">Name of the parameter to read</param>
		/// <param name="verify">If true and the parameter needs to be combined (ex: channel 1+2), the parameter will be read and verified twice</param>
		/// <param name="preferVolatileWhenAvailable">If true, volatile parameters will be read from RAM instead of EEPROM in firmware, when available as volatile read first</param>
		/// <returns>the value read from the instrument.</returns>
		public static T ReadValue<T>(
			this IAcousticParameterAccess access,
			ParameterIdentifier parameterIdentifier,
			bool verify = true,
			bool preferVolatileWhenAvailable = true)
		{
			// This blocks the calling thread until the async read completes.
			return access.ReadValueAsync<T>(parameterIdentifier, verify, preferVolatileWhenAvailable).AwaitSynchronously();
		}
		
		/// <summary>
		/// Reads a value from the instrument.
		/// </summary>
		/// <typeparam name="T">The requested type of the value.</typeparam>
		/// <param name="access">The <see cref="IAcousticParameterAccess"/>.</param>
		/// <param name="parameterIdentifier">Name of the parameter to read</param>
		/// <param name="verify">If true and the parameter needs to be combined (ex: channel 1+2), the parameter will be read and verified twice</param>
		/// <param name="preferVolatileWhenAvailable">If true, volatile parameters will be read from RAM instead of EEPROM in firmware, when available as volatile read first</param>
		/// <returns>the value read from the instrument.</returns>
		public static async Task<T> ReadValueAsync<T>(
			this IAcousticParameterAccess access,
			ParameterIdentifier parameterIdentifier, 
			bool verify = true,
			bool preferVolatileWhenAvailable = true)
		{
			// A single-element batch read is used, and the result is indexed by the same
			// identifier, then converted to T; the conversion can fail if the value does not fit
			// T.
			return (await (access.ReadValuesAsync(new []{ parameterIdentifier }, verify, preferVolatileWhenAvailable)
					.ConfigureAwait(false)))[parameterIdentifier].ConvertTo<T>();
		}
	}
}

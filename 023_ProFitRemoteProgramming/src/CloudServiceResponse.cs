using System.Diagnostics.Contracts;
using ProFit.RemoteProgramming.Contracts;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces;


namespace ProFit.RemoteProgramming
{
	/// <summary>
	/// Represents a cloud service response.
	/// </summary>
	/// <typeparam name="T">Generic containing the response data.</typeparam>
	[ContractClass( typeof( CloudServiceResponseContract<> ) )]
	public class CloudServiceResponse<T> : ICloudServiceResponse<T>
	{
		#region Interface Members/ICloudServiceResponse<T>

		/// <summary>
		/// Gets the result of the cloud call.
		/// </summary>
		public CloudServiceCallResult CallResult { get; }

		/// <summary>
		/// Gets the generic response data.
		/// </summary>
		public T Data { get; }

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes an instance of a CloudServiceResponse.
		/// </summary>
		/// <param name="data">The generic data of the response.</param>
		/// <param name="callResult">The result of the call.</param>
		public CloudServiceResponse(T data, CloudServiceCallResult callResult)
		{
			// Data is stored as given, including null or default, so callers should check
			// CallResult before relying on Data.
			Data = data;
			CallResult = callResult;
		}

		#endregion
	}
}

using System.Diagnostics.Contracts;

namespace ProFit.RemoteProgramming.Contracts
{
	/// <summary>
	/// The contract class <see cref="CloudServiceResponse{T}"/> names; it states no conditions beyond the response's own.
	/// </summary>
	[ContractClassFor( typeof( CloudServiceResponse<> ) )]
	internal abstract class CloudServiceResponseContract<T>
	{
	}
}

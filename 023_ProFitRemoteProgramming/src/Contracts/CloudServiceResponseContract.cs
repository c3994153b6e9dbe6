using System.Diagnostics.Contracts;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.RemoteProgramming.Contracts
{
    /// <summary>
    /// The code contract of <see cref="CloudServiceResponse{T}"/>: it states no condition of its own.
    /// </summary>
    [ContractClassFor(typeof(CloudServiceResponse<>))]
    internal abstract class CloudServiceResponseContract<T> : ICloudServiceResponse<T>
    {
        public abstract CloudServiceCallResult CallResult { get; }

        public abstract T Data { get; }
    }
}

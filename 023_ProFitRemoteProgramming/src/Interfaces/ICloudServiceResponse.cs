/*
 * Pairs a call result with its data; because T is covariant, a response of a derived type passes
 * as one of its base type.
 */
using ProFit.RemoteProgramming.Enums;

namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudServiceResponse<out T>
    {
        CloudServiceCallResult CallResult { get; }

        T Data { get; }
    }
}

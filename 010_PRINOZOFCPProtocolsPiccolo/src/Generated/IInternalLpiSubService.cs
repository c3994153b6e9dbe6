/*
 * Groups the parameter commands into one internal service, exposing each command contract as a
 * read-only property named with its version. The eleven properties cover checking, getting,
 * setting and refreshing parameters and contexts, plus setting the cookie.
 * IInternalProgrammingService exposes this service through its Lpi property.
 */
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal interface IInternalLpiSubService
    {
        IInternalLpiCheckParametersV1Command InternalCheckParametersV1 { get; }
        IInternalLpiGetCompressedParametersV1Command InternalGetCompressedParametersV1 { get; }
        IInternalLpiGetParameterArrayByIdV1Command InternalGetParameterArrayByIdV1 { get; }
        IInternalLpiGetParameterByIdV1Command InternalGetParameterByIdV1 { get; }
        IInternalLpiGetParametersV1Command InternalGetParametersV1 { get; }
        IInternalLpiRefreshContextByIdV1Command InternalRefreshContextByIdV1 { get; }
        IInternalLpiSetCompressedParametersV1aCommand InternalSetCompressedParametersV1a { get; }
        IInternalLpiSetCookieV1Command InternalSetCookieV1 { get; }
        IInternalLpiSetParameterArrayByIdV1Command InternalSetParameterArrayByIdV1 { get; }
        IInternalLpiSetParameterByIdV1Command InternalSetParameterByIdV1 { get; }
        IInternalLpiSetParametersV1Command InternalSetParametersV1 { get; }
    }
}

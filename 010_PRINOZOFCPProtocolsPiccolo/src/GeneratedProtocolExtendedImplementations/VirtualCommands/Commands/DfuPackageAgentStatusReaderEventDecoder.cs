using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.GeneratedProtocolExtendedImplementations.VirtualCommands.Commands
{
    /// <summary>
    /// Provides the V1a methods and automatically uses the V1 command or decoder if a V1a command or decoder is not available.
    /// </summary>
    public class DfuPackageAgentStatusReaderEventDecoder : IDfuPackageAgentStatusReaderEventDecoder, ICanDecodeResponse<IDfuGetStatusV1aResponse>
    {
        private readonly IDfuGetStatusV1aCommand _getStatusCommandV1a;
        private readonly IDfuGetStatusV1Command _getStatusCommand;
        private readonly IDfuGetPackageInfoV1Command _getPackageInfoCommand;
        private readonly IDfuGetPackageInfoV1aCommand _getPackageInfoV1aCommand;

        private readonly ICanDecodeResponse<IDfuGetStatusV1aResponse> _v1aDecoder;
        private readonly ICanDecodeResponse<IDfuGetStatusV1Response> _v1Decoder;

        /// <summary>
        /// Creates the instance with the supplied parameters.
        /// </summary>
        /// <param name="v1GetStatusCommand">
        /// Optional, but required if <paramref name="v1aGetStatusCommand"/>
        /// is null or will throw an exception on the first run DFU request.
        /// </param>
        /// <param name="v1aGetStatusCommand">
        /// Optional, but required if <paramref name="v1GetStatusCommand"/>
        /// is null or will throw an exception on the first run DFU request.
        /// </param>
        /// <param name="getPackageInfoCommand">
        /// Optional, but required if <paramref name="getPackageInfoV1aCommand"/>
        /// is null or will throw an exception on the first run DFU request.
        /// </param>
        /// <param name="getPackageInfoV1aCommand">
        /// Optional, but required if <paramref name="getPackageInfoCommand"/>
        /// is null or will throw an exception on the first run DFU request.
        /// </param>
        public DfuPackageAgentStatusReaderEventDecoder(IDfuGetStatusV1Command v1GetStatusCommand,
                                                       IDfuGetStatusV1aCommand v1aGetStatusCommand,
                                                       IDfuGetPackageInfoV1Command getPackageInfoCommand,
                                                       IDfuGetPackageInfoV1aCommand getPackageInfoV1aCommand)
        {
            // Throws when both commands are null, both unsupported, or one is null and the other
            // unsupported; it passes only when at least one reports IsSupported as true.
            void ThrowIfAtLeastOneIsNotSupported(IIsSupportedCommand command1, IIsSupportedCommand command2, Type logThisCommandTypeOnError)
            {
                // ReSharper disable once PossibleInvalidOperationException
                if (command1?.IsSupported == command2?.IsSupported && 
                    command2?.IsSupported != true)
                {
                    // The parameter name is always the V1a status argument, even when the
                    // package-info pair is the one being checked.
                    throw new ArgumentException($"At least one supported and non-null command instance providing the minimum functionality of {logThisCommandTypeOnError} be provided.", nameof(v1aGetStatusCommand));
                }
            }

            _getStatusCommand = v1GetStatusCommand;
            _getStatusCommandV1a = v1aGetStatusCommand;
            _getPackageInfoCommand = getPackageInfoCommand;
            _getPackageInfoV1aCommand = getPackageInfoV1aCommand;

            ThrowIfAtLeastOneIsNotSupported(_getStatusCommand, _getStatusCommandV1a, typeof(IDfuGetStatusV1Command));
            ThrowIfAtLeastOneIsNotSupported(_getPackageInfoCommand, _getPackageInfoV1aCommand, typeof(IDfuGetPackageInfoV1Command));

            // ReSharper disable once PossibleInvalidOperationException
            if (_getStatusCommandV1a?.IsSupported == true)
            {
                _v1aDecoder = _getStatusCommandV1a.CreateCommand();
            }
            else
            {
                _v1Decoder = _getStatusCommand.CreateCommand();
            }
        }

        /// <summary>Decodes a response from the Piccolo version 1 or version 1a response based on what's supported by the device.</summary>
        /// <param name="responseFromAid">
        /// Response from the accessory indicating the firmware upgrade status.  Default packed structure supported is version 1a.
        /// If version is 1 decoding will automatically be adapted.  If any version other than 1 or 1a is returned an exception will be thrown.
        /// </param>
        /// <param name="remainingBytes">The remaining bytes from the response, if any, that are outside the response range as indicated by the count in the response.</param>
        /// <returns>The decoded response.</returns>
        public IDfuGetStatusV1aResponse DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // _v1Decoder is null whenever _v1aDecoder is set, and the reverse holds too, so this
            // null check alone picks the path.
            if (_v1aDecoder != null)
            {
                return _v1aDecoder.DecodeResponse(responseFromAid, out remainingBytes);
            }

            // V1 responses are lifted to the V1a shape, so callers only ever deal with V1a.
            return ConvertV1ResponseToV1a(_v1Decoder.DecodeResponse(responseFromAid, out remainingBytes));
        }

        /// <summary>Provides the <see cref="GetDeviceFirmwareUpgradeStatusAsync"/> command.</summary>
        public async Task<IDfuGetStatusV1aResponse> GetDeviceFirmwareUpgradeStatusAsync()
        {
            if (_getStatusCommandV1a?.IsSupported == true)
            {
                return await _getStatusCommandV1a.GetStatusAsync().ConfigureAwait(false);
            }

            return ConvertV1ResponseToV1a(await _getStatusCommand.GetStatusAsync().ConfigureAwait(false));
        }

        private static IDfuGetStatusV1aResponse ConvertV1ResponseToV1a(IDfuGetStatusV1Response v1Response)
        {
            // Re-parses the V1 bytes as a V1a structure; this relies on the V1a layout beginning
            // with the V1 fields, and any bytes left over are discarded.
            return new DfuGetStatusV1aResponse(new ArraySegment<byte>(v1Response.GetBytes().AsArray()), out _);
        }

        /// <summary>Provides the <see cref="GetDeviceFirmwareUpgradePackageInformationAsync"/> command.</summary>
        public async Task<IDfuGetPackageInfoV1aResponse> GetDeviceFirmwareUpgradePackageInformationAsync()
        {
            // The V1a and V1 choices are made separately for status and package info, since a
            // device may support V1a for only one of them.
            if (_getPackageInfoV1aCommand?.IsSupported == true)
            {
                return await _getPackageInfoV1aCommand.GetPackageInfoAsync().ConfigureAwait(false);
            }

            return ConvertV1ResponseToV1a(await _getPackageInfoCommand.GetPackageInfoAsync().ConfigureAwait(false));
        }

        private static IDfuGetPackageInfoV1aResponse ConvertV1ResponseToV1a(IDfuGetPackageInfoV1Response v1Response)
        {
            // V1 has no value for the third V1a field, so it is filled with 0.
            var responseBytes = DfuGetPackageInfoV1aResponse.ToBytes(v1Response.SequenceNumber, v1Response.DfuId, 0);
            return new DfuGetPackageInfoV1aResponse(new ArraySegment<byte>(responseBytes.ToArray(responseBytes.Count)), out _);
        }
    }
}

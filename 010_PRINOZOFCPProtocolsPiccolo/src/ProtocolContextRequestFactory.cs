/*
 * Builds the context, group, parameter and element request tree from a flat sequence of element
 * keys, starting a new node whenever an index differs from the previous key's. Keys must therefore
 * arrive grouped: a repeated index after a different one opens a second node, so parameters 1, 2,
 * 1 give three parameter requests. Common exposes a shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public class ProtocolContextRequestFactory : IProtocolContextRequestFactory
    {
        private static ProtocolContextRequestFactory _protocolContextRequestFactory;

        /// <summary>
        /// Shared instance held in the static field through ThreadSafe.LazyInit.
        /// </summary>
        public static IProtocolContextRequestFactory Common => ThreadSafe.LazyInit(ref _protocolContextRequestFactory);

        public IList<ProtocolContextRequest> CreateProtocolContextRequests(IEnumerable<ElementKey> elementKeys)
        {
            return CreateProtocolContextRequestsThreadSafe(elementKeys);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static IList<ProtocolContextRequest> CreateProtocolContextRequestsThreadSafe(IEnumerable<ElementKey> elementKeys)
        {
            List<ProtocolContextRequest> protocolContextRequests = new List<ProtocolContextRequest>();

            List<ProtocolGroupRequest> protocolGroupRequests = new List<ProtocolGroupRequest>();
            List<ProtocolParameterRequest> protocolParameterRequests = new List<ProtocolParameterRequest>();
            List<ProtocolElementRequest> protocolElementRequests = new List<ProtocolElementRequest>();

            // First throws InvalidOperationException on an empty sequence; elementKeys is
            // enumerated twice, here and in the loop.
            ElementKey firstElementKey = elementKeys.First();
            ProtocolParameterRequest currentProtocolParameterRequest = new ProtocolParameterRequest(firstElementKey.ParameterIndex, protocolElementRequests);
            // Convert.ToByte throws OverflowException for group indices above 255.
            ProtocolGroupRequest currentProtocolGroupRequest = new ProtocolGroupRequest(Convert.ToByte(firstElementKey.GroupIndex), protocolParameterRequests);
            ProtocolContextRequest currentProtocolContextRequest = new ProtocolContextRequest(firstElementKey.ContextIndex, protocolGroupRequests);

            foreach (ElementKey elementKey in elementKeys)
            {
                bool contextIndexChanged = elementKey.ContextIndex != currentProtocolContextRequest.Index;
                // Changes cascade downward: a new context also closes the group and the parameter,
                // and a new group closes the parameter.
                bool groupIndexChanged = elementKey.GroupIndex != currentProtocolGroupRequest.Index || contextIndexChanged;
                bool parameterIndexChanged = elementKey.ParameterIndex != currentProtocolParameterRequest.Index || groupIndexChanged;

                // Order matters: the finished parameter is added to the old group before the group
                // is replaced, and that group is added to the old context before the context is
                // replaced.
                if (parameterIndexChanged)
                {
                    currentProtocolGroupRequest.Parameters.Add(currentProtocolParameterRequest);

                    protocolElementRequests = new List<ProtocolElementRequest>();
                    currentProtocolParameterRequest = new ProtocolParameterRequest(elementKey.ParameterIndex, protocolElementRequests);
                }

                if (groupIndexChanged)
                {
                    currentProtocolContextRequest.Groups.Add(currentProtocolGroupRequest);
                
                    protocolParameterRequests = new List<ProtocolParameterRequest>();
                    currentProtocolGroupRequest = new ProtocolGroupRequest(Convert.ToByte(elementKey.GroupIndex), protocolParameterRequests);
                }
                
                if (contextIndexChanged)
                {
                    protocolContextRequests.Add(currentProtocolContextRequest);
                
                    protocolGroupRequests = new List<ProtocolGroupRequest>();
                    currentProtocolContextRequest = new ProtocolContextRequest(elementKey.ContextIndex, protocolGroupRequests);
                }

                // A negative ElementIndex adds no element, leaving the parameter's Elements empty,
                // which the bit-stream writer encodes as the whole parameter.
                if (elementKey.ElementIndex >= 0)
                {
                    protocolElementRequests.Add(new ProtocolElementRequest(Convert.ToUInt16(elementKey.ElementIndex)));
                }
            }

            // Closes the last open parameter, group and context, which the loop never adds.
            // Example: keys (0,0,0,0), (0,0,0,1), (0,0,1,-1), (1,2,0,0) give context 0, whose
            // group 0 holds parameter 0 [0,1] and parameter 1 [], then context 1, whose group 2
            // holds parameter 0 [0].
            currentProtocolGroupRequest.Parameters.Add(currentProtocolParameterRequest);
            currentProtocolContextRequest.Groups.Add(currentProtocolGroupRequest);

            protocolContextRequests.Add(currentProtocolContextRequest);

            return protocolContextRequests;
        }
    }
}

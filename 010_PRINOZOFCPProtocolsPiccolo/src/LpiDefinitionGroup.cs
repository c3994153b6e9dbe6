/*
 * Decodes one group definition: a direction from flag bits, an id, and a run of fixed-size
 * parameter records, each turned into an LpiDefinitionParameter.
 */
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalModel.Entity;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public class LpiDefinitionGroup
    {
        public LogicalParameterGroupDirection Direction;
        public ushort Id;
        public LpiDefinitionParameter[] Parameters;

        public LpiDefinitionGroup(byte flags, ushort id, int numberOfParameters, byte[] parameters)
        {
            var isSource = (flags & 1) != 0;
            var isTarget = (flags & 2) != 0;

            // Bit 0 alone gives Input and bits 0 and 1 together give Bidirectional; any flags
            // without bit 0 set, such as 2 or 0, give Output.
            if (isSource && !isTarget)
                Direction = LogicalParameterGroupDirection.Input;
            else if (isSource && isTarget)
                Direction = LogicalParameterGroupDirection.Bidirectional;
            else
                Direction = LogicalParameterGroupDirection.Output;

            Id = id;

            Parameters = new LpiDefinitionParameter[numberOfParameters];
            var offset = 0;
            for (var i = 0; i < numberOfParameters; i++)
            {
                // Parameter i comes from bytes 6i to 6i+5, so the third parameter uses offsets 12
                // to 17.
                var parameter = new LpiDefinitionParameter(parameters.Skip(offset).Take(6).AsArray());
                Parameters[i] = parameter;
                offset += 6; // Packed data size per parameter is 6 bytes
            }
        }
    }
}

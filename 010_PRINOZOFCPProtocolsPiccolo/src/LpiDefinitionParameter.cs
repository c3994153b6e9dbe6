/*
 * Splits a six-byte parameter record into a 16-bit id followed by four one-byte index fields.
 */
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public class LpiDefinitionParameter
    {
        public ushort Id;
        public int RangeIndex;

        public int BitCountIndex;
        public int ElementCountIndex;

        public int EnumIndex;

        /// <summary>
        /// A range byte of 255 marks full range, and any enum byte other than 254 marks an enum.
        /// </summary>
        public bool IsFullRange => RangeIndex == 255;
        public bool IsEnum => EnumIndex != 254;

        public LpiDefinitionParameter(byte[] parameterData)
        {
            Id = parameterData.GetUInt16(0);
            RangeIndex = parameterData[2];
            BitCountIndex = parameterData[3];
            ElementCountIndex = parameterData[4];
            EnumIndex = parameterData[5];
        }
    }
}

using System;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// Where a single-element parameter of the Piccolo MDA lies in the MDA's bits, laid out as the firmware definition
    /// state lays them (FirmwareDefinitionStateFactory: the table's elements back to back, a reserved entry one bit).
    /// </summary>
    internal static class PiccoloMdaElementBitRange
    {
        public static (int bitIndex, int bitCount) Of(string parameterName)
        {
            var bitIndex = 0;
            foreach (var element in PiccoloMdaElementDefinitions.Elements)
            {
                if (element?.ParameterName == parameterName)
                {
                    return (bitIndex, element.BitCount);
                }

                bitIndex += element?.BitCount ?? 1;
            }

            throw new ArgumentOutOfRangeException(nameof(parameterName), parameterName, "The Piccolo MDA has no such parameter.");
        }
    }
}

/*
 * Maps the exact strings "Right" and "Left" to Side values; any other text, other casing or null
 * gives Side.Unknown.
 */
namespace PRINOZO.Common.ComponentFramework.Data
{
    public static class SideFunctions
    {
        public static Side StringToSide(this string sideAsString)
        {
            var side = Side.Unknown;

            if (sideAsString == "Right")
            {
                side = Side.Right;
            }

            if (sideAsString == "Left")
            {
                side = Side.Left;
            }

            return side;
        }
    }
}

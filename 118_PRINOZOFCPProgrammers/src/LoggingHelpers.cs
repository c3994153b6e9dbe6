/*
 * Writes debug lines for DataToAid with ">>" and DataFromAid with "<<". Each line holds an
 * optional side, the marker and the bytes in hex, or "No data" for a null or empty array.
 */
namespace PRINOZO.FCP.Programmers
{
    using System.Linq;
    using System.Text;

    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;

    public static class LoggingHelpers
    {
        public static void DataToAid(this ICategorizedLogger logger, byte[] bytes, Side? side = null)
        {
            string Result()
            {
                // Sized at three characters per byte plus eight for the prefix; a null array
                // counts as three bytes, so 4 bytes give 20 and null gives 17.
                var b = new StringBuilder(((bytes?.Length) ?? 3) * 3 + 8);
                if (side.HasValue)
                {
                    b.Append($"{side.Value} ");
                }

                b.Append(">> ");
                b.Append((bytes == null || bytes.Count() < 1) ? "No data" : bytes.ToHexString(" "));
                return b.ToString();
            }

            // Passed as a delegate, so the text is built only when the logger invokes it.
            logger.Debug(Result);
        }

        public static void DataFromAid(this ICategorizedLogger logger, byte[] bytes, Side? side = null)
        {
            string Result()
            {
                var b = new StringBuilder(((bytes?.Length) ?? 3) * 3 + 8);
                if (side.HasValue)
                {
                    b.Append($"{side.Value} ");
                }

                b.Append("<< ");
                b.Append((bytes == null || bytes.Count() < 1) ? "No data" : bytes.ToHexString(" "));
                return b.ToString();
            }

            logger.Debug(Result);
        }
    }
}

/*
 * Returns the interned copy of a string so that equal strings share one instance. Null passes
 * through unchanged, and any empty string becomes string.Empty.
 */
namespace PRINOZO.Common.ComponentFramework.Data
{
    public static class StringInternExtensions
    {
        public static string GetInternedReference(this string str)
        {
            if (str == null)
            {
                return null;
            }

            if (str.Length == 0)
            {
                return string.Empty;
            }

            return string.Intern(str);
        }
    }
}

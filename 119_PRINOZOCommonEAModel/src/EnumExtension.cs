/*
 * Gives any enum value a display string taken from its Description attribute, falling back to the
 * member name.
 */
using System.ComponentModel;
using System.Linq;
using System;

namespace PRINOZO.Common.EAModel
{
    public static class EnumExtension
    {
    #region Methods

        /// <summary>
        /// Attaches this enum extension method to all enums.
        /// </summary>
        /// <param name="enumeration"></param>
        /// <returns></returns>
        public static String CustomToString(this Enum enumeration)
        {
            var value = enumeration.ToString();
            // Expects a value that names a single declared member; for a combined or undeclared
            // value, ToString yields no member name and GetField finds no field.
            var member = enumeration.GetType().GetField(value);
            var attributes = member.GetCustomAttributes(typeof(DescriptionAttribute), true);
            // Only the first DescriptionAttribute found is used.
            var descriptiveAttribute = attributes.FirstOrDefault() as DescriptionAttribute;
            if (descriptiveAttribute != null) value = descriptiveAttribute.Description;

            return value;
        }
    #endregion
    }
}

/*
 * Builds an automation id for a navigation item: "NavMenuItem_" followed by the Description
 * attribute text of the enum field that has the item's value. It falls back to the plain value
 * text when no field matches or the chosen field has no description.
 */
using System.ComponentModel;

namespace ProFit.Application.MVC
{
    public static class FittingViewIdExtensions
    {
        public static string ToAutomationId(this FittingViewId navItemId)
        {
            const string prefix = "NavMenuItem_";

            var type = navItemId.GetType();
            // Of the names that share the value (another version's names stand as aliases), the one with a description.
            var memInfo = type.GetFields().Where(f => f.IsLiteral && navItemId.Equals(f.GetValue(null))).OrderByDescending(f => f.IsDefined(typeof(DescriptionAttribute), false)).ToArray();
            // A value with no matching named field, such as a cast number outside the enum, gives
            // an empty array and falls back to the value's own text.
            if (memInfo == null || memInfo.Length == 0)
            {
                return prefix + navItemId;
            }

            var descriptionAttributes = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (descriptionAttributes == null || descriptionAttributes.Length == 0)
            {
                return prefix + navItemId;
            }

            return prefix + ((DescriptionAttribute)descriptionAttributes[0]).Description;
        }
    }
}

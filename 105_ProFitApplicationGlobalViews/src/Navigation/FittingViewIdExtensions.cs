/*
 * Turns a fitting view ID into a menu automation ID by reading the member's Description text
 * through reflection and prefixing it with NavMenuItem_.
 */
using System.ComponentModel;

namespace ProFit.Application.GlobalViews.Navigation
{
    public static class FittingViewIdExtensions
    {
        public static string ToAutomationId(this FittingViewId navItemId)
        {
            const string automationPrefix = "NavMenuItem_";
            var members = navItemId.GetType().GetMember(navItemId.ToString());
            if (members != null && members.Length > 0)
            {
                var attributes = members[0].GetCustomAttributes(typeof (DescriptionAttribute),
                    false);
                if (attributes != null && attributes.Length > 0)
                {
                    return automationPrefix + ((DescriptionAttribute) attributes[0]).Description;
                }
            }
            
            // Reached when no member matches or the member lacks a Description. Undefined gives
            // NavMenuItem_Undefined, and the unnamed value 0 gives NavMenuItem_0.
            return automationPrefix + navItemId.ToString();
        }
    }
}

/*
 * Defines roles as instances of a string-based enumeration base, with five static roles and a
 * check that treats BusinessDecisionMaker and TechnicalAdministration as administrator roles.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.RemoteProgramming.Data.Enums
{
    public class NoahEsRole : StringEnumerationBase
    {
        public NoahEsRole()
        {
        }

        public NoahEsRole(string roleId) : base(roleId)
        {
        }

        /// <summary>
        /// Each static role wraps the id string given here, and IsAdministratorRole compares
        /// against these same instances.
        /// </summary>
        public static NoahEsRole BusinessDecisionMaker = new NoahEsRole("BusinessDecisionMaker");
        public static NoahEsRole TechnicalAdministration = new NoahEsRole("TechnicalAdministration");
        public static NoahEsRole AdministrativeSupport = new NoahEsRole("AdministrativeSupport");
        public static NoahEsRole Level1 = new NoahEsRole("Level1");
        public static NoahEsRole Level2 = new NoahEsRole("Level2");

        public static bool IsAdministratorRole(NoahEsRole role)
        {
            return role == BusinessDecisionMaker || role == TechnicalAdministration;
        }
    }
}

/*
 * Holds the values a module receives on its command line from the module API host: optional
 * action, unbound action, archived action and module IDs, an action group timestamp, a print flag
 * and an extra argument. Util fills an instance made by the parameterless constructor by matching
 * these key constants against each argument, while the other two constructors build one directly.
 */
namespace ModuleApiProxyLib
{

    internal class CmdLineModuleApi
    {
        #region Constructors
        public CmdLineModuleApi()
        {
        }

        /// <summary>
        /// Rejects a null module ID with ArgumentException; the parser does not enforce this, so
        /// only instances built here are sure to have a ModuleID.
        /// </summary>
        public CmdLineModuleApi(int? moduleID, int? actionID, int? unboundActionID, int? archivedActionID, System.DateTime? actionGroup, bool? print, string customCmdLineArg = null)
        {
            ActionID = actionID;
            UnboundActionID = unboundActionID;
            ArchivedActionID = archivedActionID;
            if (moduleID == null)
            {
                throw new System.ArgumentException("CmdLineModuleAPI: ModuleId is Null");
            }
            ModuleID = (int)moduleID;
            ActionGroup = actionGroup;
            Print = print;
            CustomCmdLineArg = customCmdLineArg;
        }

        /// <summary>
        /// Leaves ModuleID null and always sets ActionGroup, since the date is not nullable here.
        /// </summary>
        public CmdLineModuleApi(int? actionID, int? unboundActionID, int? archivedActionID, System.DateTime actionGroup, bool? print, string customCmdLineArg = null)
        {
            ActionID = actionID;
            UnboundActionID = unboundActionID;
            ArchivedActionID = archivedActionID;
            ActionGroup = actionGroup;
            Print = print;
            CustomCmdLineArg = customCmdLineArg;
        }

        #endregion
        #region Fields

        public int? ActionID { get; set; }

        public int? UnboundActionID { get; set; }

        public int? ArchivedActionID { get; set; }

        public int? ModuleID { get; set; }

        public System.DateTime? ActionGroup { get; set; }

        public bool? Print { get; set; }

        public string CustomCmdLineArg { set; get; }

        #endregion

        #region Constants

        /// <summary>
        /// Prefix marking an argument as module API data; the other keys follow it back to back
        /// with no separator, e.g. -NoahModuleAPIAction=12Module=3.
        /// </summary>
        public const string NoahKey = "-NoahModuleAPI";

        public const string ActionKey = "Action=";

        public const string UnboundActionKey = "UnboundAction=";

        public const string ArchivedActionKey = "AchivedAction=";

        public const string ModuleKey = "Module=";

        public const string PrintKey = "Print=";

        public const string ActionGroupKey = "ActionGroup=";
        #endregion
    }
}

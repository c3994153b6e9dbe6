/*
 * Turns the process arguments into a CmdLineModuleApi. Only arguments beginning with the module
 * API prefix are read. Each one is stripped of the prefix and consumed key by key, with GetNumber,
 * GetNumberLong or GetPrintValue removing a key and its value from the front of the remaining text
 * through a ref string. Unknown text raises ArgumentException, as does setting both an action and
 * an unbound action.
 */
using System.Linq;
using ModuleApiProxyLib;

namespace ModuleApiProxyLib
{

    internal static class Util
    {

        #region Internal Methods
        internal static CmdLineModuleApi ParseCmdLineModuleAPI(string[] args)
        {
            var cmdLine = new CmdLineModuleApi();
            // Several prefixed arguments are allowed; a key seen again later overwrites the
            // earlier value.
            var  moduleApiArgs = args.Where(s => s.StartsWith(CmdLineModuleApi.NoahKey));
            foreach (var arg in moduleApiArgs)
            {
                var remains = arg.Substring(CmdLineModuleApi.NoahKey.Length, arg.Length - CmdLineModuleApi.NoahKey.Length);
                while (remains.Length > 0)
                {
                    // Kept so the error message can show the text where matching failed.
                    var tmp = remains;
                    if (remains.StartsWith(CmdLineModuleApi.ActionKey))
                    {
                        cmdLine.ActionID = GetNumber(ref remains, CmdLineModuleApi.ActionKey);
                    }
                    else if (remains.StartsWith(CmdLineModuleApi.UnboundActionKey))
                    {
                        cmdLine.UnboundActionID = GetNumber(ref remains, CmdLineModuleApi.UnboundActionKey);
                    }
                    else if (remains.StartsWith(CmdLineModuleApi.ArchivedActionKey))
                    {
                        cmdLine.ArchivedActionID = GetNumber(ref remains, CmdLineModuleApi.ArchivedActionKey);
                    }
                    else if (remains.StartsWith(CmdLineModuleApi.ModuleKey))
                    {
                        cmdLine.ModuleID = GetNumber(ref remains, CmdLineModuleApi.ModuleKey);
                    }
                    else if (remains.StartsWith(CmdLineModuleApi.ActionGroupKey))
                    {
                        var key = GetNumberLong(ref remains, CmdLineModuleApi.ActionGroupKey);
                        if (key != null)
                        {
                            // The value is read in DateTime.ToBinary form, which is why
                            // GetNumberLong allows a leading minus sign for this key.
                            cmdLine.ActionGroup = System.DateTime.FromBinary((long)key);
                        }
                        else
                        {
                            cmdLine.ActionGroup = null;
                        }
                    }
                    else if (remains.StartsWith(CmdLineModuleApi.PrintKey))
                    {
                        cmdLine.Print = GetPrintValue(ref remains, CmdLineModuleApi.PrintKey);
                    }
                    else
                    {
                        throw new System.ArgumentException("Error in command line " + arg + ", near " + tmp);
                    }
                }
            }
            // ModuleID is not required here, unlike in the constructor that takes it; only this
            // pair of IDs is checked.
            if (cmdLine.ActionID != null && cmdLine.UnboundActionID != null)
            {
                throw new System.ArgumentException("ParseCmdLine: Action ID and unbound action id must not be set at the same time");
            }
            return cmdLine;
        }  
       #endregion

        #region Private Methods

        #region Parcing Cmdline Private Methods

        /// <summary>
        /// s must start with Key. Reads the run of digits after Key and leaves the rest in s; e.g.
        /// s = "Action=12Module=3" returns 12 and leaves "Module=3". No digits throws
        /// ArgumentException, and a run too long for int makes int.Parse throw OverflowException.
        /// </summary>
        private static int? GetNumber(ref string s, string Key)
        {
            s = s.Substring(Key.Length, s.Length - Key.Length);
            int i;
            for (i = 0; i < s.Length; i++)
            {
                if (!char.IsDigit(s[i]))
                {
                    break;
                }
            }
            if (i == 0)
            {
                throw new System.ArgumentException(string.Format("Number expected to follow {0}", Key));
            }
            int? res;
            if (i == s.Length)
            {
                res = int.Parse(s);
            }
            else
            {
                var nr = s.Remove(i);
                res = int.Parse(nr);
            }
            s = s.Substring(i, s.Length - i);

            return res;
        }

        /// <summary>
        /// Same as GetNumber but for long, except that for the action group key a minus sign at
        /// index 0 is skipped by the digit test and passed on to long.Parse; e.g.
        /// "ActionGroup=-42Print=True" returns -42 and leaves "Print=True".
        /// </summary>
        private static long? GetNumberLong(ref string s, string Key)
        {
            s = s.Substring(Key.Length, s.Length - Key.Length);
            int i;
            for (i = 0; i < s.Length; i++)
            {
                if (Key == CmdLineModuleApi.ActionGroupKey && (s.StartsWith("-") && i == 0))
                {
                    continue;
                }
                else if(!char.IsDigit(s[i]))
                    break;
            }
            if (i == 0)
            {
                throw new System.ArgumentException(string.Format("Number expected to follow {0}", Key));
            }
            long? res;
            if (i == s.Length)
            {
                res = long.Parse(s);
            }
            else
            {
                var nr = s.Remove(i);
                res = long.Parse(nr);
            }
            s = s.Substring(i, s.Length - i);

            return res;
        }

        /// <summary>
        /// Compares against the whole remaining text, so a print value is consumed only when it
        /// ends the argument: "Print=True" gives true and leaves an empty string. Any other text
        /// returns null and stays in s, where the parser then throws on it as an unknown key unless
        /// s is empty.
        /// </summary>
        private static bool? GetPrintValue(ref string s, string Key)
        {
            s = s.Substring(Key.Length, s.Length - Key.Length);
            if (s.Equals("True"))
            {
                s = s.Substring("True".Length, s.Length - "True".Length);
                return true;
            }
            else if (s.Equals("False"))
            {
                s = s.Substring("False".Length, s.Length - "False".Length);
                return false;
            }
            return null;       
        }
        #endregion
        #endregion
    }
}

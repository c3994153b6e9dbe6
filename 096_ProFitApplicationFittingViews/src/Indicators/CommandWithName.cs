/*
 * Immutable holder that pairs a DelegateCommand with a display name and an automation ID. All
 * three values are set once in the constructor and exposed read-only.
 */
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Indicators
{
    public class CommandWithName
    {
        private readonly string _name;
        private readonly string _automationID;
        private readonly DelegateCommand _command;

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public string AutomationID
        {
            get
            {
                return this._automationID;
            }
        }

        public DelegateCommand Command
        {
            get
            {
                return this._command;
            }
        }

        /// <summary>
        /// Arguments are stored as given with no null checks, so a null name, ID or command is
        /// exposed unchanged through the properties.
        /// </summary>
        public CommandWithName(string name, string automationID, DelegateCommand command)
        {
            this._name = name;
            this._automationID = automationID;
            this._command = command;
        }
    }
}

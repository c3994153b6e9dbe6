/*
 * Process-wide registry of commands keyed by string. AddCommand inserts a new key or replaces the
 * existing command. GetCommand always reads from the shared Instance, even when called on another
 * instance. For a missing key or a null entry it returns a new no-op DelegateCommand, so callers
 * never receive null.
 */
using Zenrovio.Shared.Framework.MVVM;
using System.Collections.Generic;
using System.Windows.Input;

namespace ProFit.Controls.General.WPF
{
    public class CommandDictionary : Dictionary<string, ICommand>, ICommandProvider
    {
        // Static Properties
        private static CommandDictionary _instance;
        public static CommandDictionary Instance => _instance ?? (_instance = new CommandDictionary());

        public void AddCommand(string key, ICommand command)
        {
            if (!ContainsKey(key))
            {
                Add(key, command);
                return;
            }

            this[key] = command;
        }
        public ICommand GetCommand(string key) => Instance.TryGetValue(key, out var command) && command != null ? command : new DelegateCommand(o => { });
    }
}

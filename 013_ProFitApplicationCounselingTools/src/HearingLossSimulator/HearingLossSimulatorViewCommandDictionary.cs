using System;
using System.Collections.Generic;
using System.Windows.Input;
using Zenrovio.Shared.Framework.MVVM;


namespace ProFit.Application.CounselingTools.HearingLossSimulator
{
    /// <summary>
    /// This class provides commands to the other parts
    /// of the application that will need them.
    /// </summary>
    internal class HearingLossSimulatorViewCommandDictionary : Dictionary<string, ICommand>, ICommandProvider
    {
        /// <summary>
        /// Created lazily on first access; the check and the creation are not locked.
        /// </summary>
        static HearingLossSimulatorViewCommandDictionary _Instance;
        public static HearingLossSimulatorViewCommandDictionary Instance
        {
            get
            {
                if (_Instance == null)
                    _Instance = new HearingLossSimulatorViewCommandDictionary();
                return _Instance;
            }
        }

        public void AddCommand(string key, ICommand command)
        {
            // Writes to the shared instance, not this object. A key that is already present is
            // left unchanged, so the first registration wins.
            if (!Instance.ContainsKey(key))
                Instance.Add(key, command);
        }

        /// <summary>
        /// Returns the command under the requested key
        /// A command must exist for each command key
        /// </summary>
        public ICommand GetCommand(string key)
        {
            // A key that was never added throws KeyNotFoundException; a key stored with a null
            // command gets a new command that does nothing.
            return (Instance[key] == null) ? new DelegateCommand(new Action<object>(delegate
            {
            })) : Instance[key];
        }
    }
}

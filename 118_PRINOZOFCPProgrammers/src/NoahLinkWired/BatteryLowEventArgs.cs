/*
 * Event arguments holding one read-only message string, set once in the constructor.
 */
using System;

namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
    public class BatteryLowEventArgs : EventArgs
    {
        public BatteryLowEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message { get; }
    }
}

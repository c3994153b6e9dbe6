/*
 * Shows error boxes on the UI dispatcher and suppresses duplicates by category. A category already
 * in _messageBoxes is skipped. Otherwise it is added, its box is shown and blocks until dismissed,
 * and the category is then removed so that the next error of that kind can appear.
 */
using System.Collections.Generic;
using ProFit.Framework.Components;
using Shared.Framework.MVVM;

namespace ProFit.Framework.Communications.Managers
{
    internal class ErrorMessageManager
    {
        public enum Category
        {
            Unknown,
            CommunicationsSystemFailure,
            WirelessBatteryLow,
            WirelessChannelError,
            WirelessPowerOff_PowerKeyPressed,
            WirelessPowerOff_IdleTimeElapsed,
            WirelessPowerOff_InsertedInCharger,
            WirelessPowerOff_SystemPowerOffCalled,
            WirelessPowerOff_Unknown,
            WirelessSystemError
        }

        private readonly IBeginInvoke _beginInvoke;
        private readonly IMessageUIProvider _messageProvider;
        /// <summary>
        /// Holds the categories whose error box is currently open.
        /// </summary>
        private readonly HashSet<Category> _messageBoxes = new HashSet<Category>();

        public ErrorMessageManager(IBeginInvoke beginInvoke, IMessageUIProvider messageProvider)
        {
            _beginInvoke = beginInvoke;
            _messageProvider = messageProvider;
        }

        public void Show(Category category, string message, string caption, MessageIcon customMessageBoxIcon)
        {
            _beginInvoke.BeginInvoke(
                () =>
                {
                    // HashSet.Add returns false when the category is already present, so a repeat
                    // error of that category while its box is open is dropped, not queued.
                    if (!Add(category))
                    {
                        return;
                    }

                    var messageBox = _messageProvider.GetUIObject(message, caption, MessageBoxButtons.Ok, customMessageBoxIcon);
                    messageBox.Show();
                    // Frees the category only after the user dismisses the blocking box.
                    Remove(category);
                });
        }

        public void Show(Category category, string message, string caption)
        {
            // Uses no icon.
            Show(category, message, caption, MessageIcon.None);
        }

        private void Remove(Category category)
        {
            _messageBoxes.Remove(category);
        }

        private bool Add(Category category)
        {
            return _messageBoxes.Add(category);
        }
    }
}

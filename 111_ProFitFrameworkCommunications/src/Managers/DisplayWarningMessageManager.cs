/*
 * Collects pending fitting warnings as a map from category to the combined sides they affect, and
 * shows them all in one warning box. AddMessageForSide merges a side into a category and
 * RemoveMessageForSide subtracts one. DisplayWarningMessages posts work through IBeginInvoke, and
 * that work builds the text from the map using the static string-key table. It then opens a new
 * box, changes the text of one that is already open, or closes it when nothing remains. Because
 * Show blocks, the open box is kept in _messageBox until it returns. After that, the right side
 * and then the left side are removed from every category.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Shared.Framework.MVVM;

namespace ProFit.Framework.Communications.Managers
{
    /// <summary>
    /// A message manager that handles the displaying of any warning messages to the user related to the fitting
    /// </summary>
    internal class DisplayWarningMessageManager
    {
        /// <summary>
        /// Unknown has no entry in the string-key table, so building text for it throws
        /// ArgumentException.
        /// </summary>
        internal enum WarningMessageCategory
        {
            Unknown,
            AidInTestMode,
            AidNoLongerConnected,
            FirmwareNotSupported,
            WirelessAidCouldNotConnect,
            ApplicationUpgradeNeeded
        }

        /// <summary>
        /// Holds the translation keys for a category's left, right and binaural wording.
        /// GetMessageForSide translates the key that matches the side and throws ArgumentException
        /// for any other value, such as None.
        /// </summary>
        private class InspireStringKeysForCategory
        {
            public InspireStringKeysForCategory(ProFitStringKeys leftInspireStringKeys, ProFitStringKeys rightInspireStringKeys, ProFitStringKeys binauralInspireStringKeys)
            {
                LeftInspireStringKeys = leftInspireStringKeys;
                RightInspireStringKeys = rightInspireStringKeys;
                BinauralInspireStringKeys = binauralInspireStringKeys;
            }

            private ProFitStringKeys LeftInspireStringKeys { get; }

            private ProFitStringKeys RightInspireStringKeys { get; }

            private ProFitStringKeys BinauralInspireStringKeys { get; }

            public string GetMessageForSide(FittingSide side)
            {
                switch (side)
                {
                    case FittingSide.Left:
                        return UITranslator.GetString(LeftInspireStringKeys);

                    case FittingSide.Right:
                        return UITranslator.GetString(RightInspireStringKeys);

                    case FittingSide.Binaural:
                        return UITranslator.GetString(BinauralInspireStringKeys);

                    default:
                        throw new ArgumentException("side");
                }
            }
        }

        private readonly IBeginInvoke _beginInvoke;
        private readonly IMessageUIProvider _messageProvider;
        /// <summary>
        /// Set only while a box opened by DisplayWarningMessages is showing, so a later call can
        /// change or close that box instead of opening a second one.
        /// </summary>
        private IMessageUI _messageBox;

        /// <summary>
        /// A category whose sides are reduced to FittingSide.None is removed instead of stored,
        /// which keeps the Count check in DisplayWarningMessages meaningful.
        /// </summary>
        private readonly IDictionary<WarningMessageCategory, FittingSide> _warningMessages = 
            new Dictionary<WarningMessageCategory, FittingSide>();

        internal DisplayWarningMessageManager(IBeginInvoke beginInvoke, IMessageUIProvider messageProvider)
        {
            _beginInvoke = beginInvoke;
            _messageProvider = messageProvider;
        }

        /// <summary>
        /// Adds a warning message side. The message will be displayed at the next time DisplayWarningMessages() is called.
        /// </summary>
        /// <param name="category"></param>
        /// <param name="side"></param>
        public void AddMessageForSide(WarningMessageCategory category, Side side)
        {
            // Side.None is rejected so an entry never ends up as FittingSide.None.
            if (side == Side.None)
                throw new ArgumentException("side");

            // A new category starts from FittingSide.None, and otherwise the incoming Side is
            // merged by AddSide into whatever side is already stored.
            var oldSide = _warningMessages.ContainsKey(category) ? _warningMessages[category] : FittingSide.None;
            _warningMessages[category] = oldSide.AddSide(side);
        }

        /// <summary>
        /// Removes a warning message side. Should be called when the warning is not relevant (e.g. when the needed fitting is complete)
        /// </summary>
        /// <param name="category"></param>
        /// <param name="side"></param>
        public void RemoveMessageForSide(WarningMessageCategory category, FittingSide side)
        {
            // Only a single side is accepted, so clearing a category on both sides takes two
            // calls, as DisplayWarningMessages does.
            if (!side.IsSingleSide())
                throw new ArgumentException("side");

            // Removing a side from a category that is not present does nothing.
            if (_warningMessages.ContainsKey(category))
            {
                var newSide = _warningMessages[category].RemoveSide(side);
                if (newSide == FittingSide.None)
                {
                    _warningMessages.Remove(category);
                }
                else
                {
                    _warningMessages[category] = newSide;
                }
            }
        }

        private void RemoveMessageForSide(FittingSide side)
        {
            // The keys are copied first because each inner call removes or reassigns dictionary
            // entries, and changing the dictionary while enumerating its Keys can throw.
            var categories = _warningMessages.Keys.ToList();
            categories.ForEach((c) => RemoveMessageForSide(c, side));
        }

        public void DisplayWarningMessages()
        {
            // When a box is open and the map is empty, the work is still dispatched so that the
            // box gets closed.
            if (_warningMessages.Count == 0 && _messageBox == null)
                return;

            _beginInvoke.BeginInvoke(
                () =>
                {
                    // The text is built inside the dispatched action, so it reflects the map when
                    // that action runs, not when DisplayWarningMessages was called.
                    var message = GetWarningMessage();

                    // display the message box
                    if (_messageBox == null)
                    {
                        // When the map yields no text, no box is opened.
                        if (message.Length > 0)
                        {
                            var caption = UITranslator.GetString(ProFitStringKeys.GENERIC_WARNING);

                            _messageBox = _messageProvider.GetUIObject(message, caption, MessageBoxButtons.Ok, MessageIcon.Warning);
                            _messageBox.Show();
                            // this call to .Show() is blocking, when user clicks OK, there is no more pending warning messages
                            _messageBox = null;
                            // Removal accepts only single sides, so every category is cleared
                            // through two passes: right first, then left.
                            RemoveMessageForSide(FittingSide.Right);
                            RemoveMessageForSide(FittingSide.Left);
                        }
                    }
                    else
                    {
                        // messages have been cleared
                        if (message.Length == 0)
                        {
                            // Nothing is pending any more, so the open box is closed instead of
                            // being left with outdated text.
                            _messageBox.Close();
                        }
                        else
                        {
                            // Change the text in the message box
                            _messageBox.Text = message;
                        }
                    }
                });
        }

        /// <summary>
        /// Every category except Unknown has an entry. AidInTestMode uses the same key for all
        /// three sides, so its wording does not change by side.
        /// </summary>
        private static readonly IDictionary<WarningMessageCategory, InspireStringKeysForCategory> InspireStringKeysForCategories =
            new Dictionary<WarningMessageCategory, InspireStringKeysForCategory>
            {
                { WarningMessageCategory.AidInTestMode,
                        new InspireStringKeysForCategory(ProFitStringKeys.COM_AidInTestModeMessage, ProFitStringKeys.COM_AidInTestModeMessage, ProFitStringKeys.COM_AidInTestModeMessage) },
                { WarningMessageCategory.AidNoLongerConnected,
                        new InspireStringKeysForCategory(
                            ProFitStringKeys.COM_AidIsNoLongerConnectedLeftSide, ProFitStringKeys.COM_AidIsNoLongerConnectedRightSide, ProFitStringKeys.COM_AidIsNoLongerConnectedOneOrBothSides) },
                { WarningMessageCategory.FirmwareNotSupported,
                        new InspireStringKeysForCategory(
                            ProFitStringKeys.COM_FirmwareNotSupportedLeft, ProFitStringKeys.COM_FirmwareNotSupportedRight, ProFitStringKeys.COM_FirmwareNotSupportedOneOrBoth) },
                { WarningMessageCategory.WirelessAidCouldNotConnect,
                        new InspireStringKeysForCategory(
                            ProFitStringKeys.COM_WirelessAidCouldNotConnectLeftSide, ProFitStringKeys.COM_WirelessAidCouldNotConnectRightSide, ProFitStringKeys.COM_WirelessAidCouldNotConnectOneOrBothSides) },
                { WarningMessageCategory.ApplicationUpgradeNeeded,
                        new InspireStringKeysForCategory(
                            ProFitStringKeys.COM_AidNotSupportedInProFitMessageLeft, ProFitStringKeys.COM_AidNotSupportedInProFitMessageRight, ProFitStringKeys.COM_AidNotSupportedInProFitMessageOneOrBoth) }
            };

        private static string GetSingleMessageText(WarningMessageCategory category, FittingSide side)
        {
            // Unknown, or any category missing from the table, throws here before any lookup.
            if (!InspireStringKeysForCategories.ContainsKey(category))
            {
                throw new ArgumentException("category");
            }

            var result = InspireStringKeysForCategories[category].GetMessageForSide(side);

            // In case of application upgrade, insert the generic product name into the message string
            if (category == WarningMessageCategory.ApplicationUpgradeNeeded)
            {
                var productString = UITranslator.GetString(ProFitStringKeys.GENERIC_Aid);
                // The translated ApplicationUpgradeNeeded strings are format strings, and the
                // generic aid name fills their {0} placeholder.
                result = string.Format(CultureInfo.CurrentCulture, result, productString);
            }

            return result;
        }

        /// <summary>
        /// Assembles the warning message text based on the current dictionary of warning messages
        /// </summary>
        /// <returns>The warning message</returns>
        private string GetWarningMessage()
        {
            // Non-empty texts are joined with a blank line between them, so categories A and B
            // give "A", two newlines, then "B". The order follows the dictionary's enumeration.
            var warningMessage = new StringBuilder();
            foreach (var keyValuePair in _warningMessages)
            {
                var category = keyValuePair.Key;
                var fittingSide = keyValuePair.Value;
                // Throws if a stored side is not Left, Right or Binaural.
                var displayedText = GetSingleMessageText(category, fittingSide);

                // Add the message to the display queue
                if (displayedText.Length > 0)
                {
                    if (warningMessage.Length > 0)
                    {
                        warningMessage.Append(Environment.NewLine);
                        warningMessage.Append(Environment.NewLine);
                    }

                    warningMessage.Append(displayedText);
                }
            }

            return warningMessage.ToString();
        }
    }
}

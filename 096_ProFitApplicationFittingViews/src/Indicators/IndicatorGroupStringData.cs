using System;
using System.Collections.Generic;
using ProFitStringEnums;
using System.Text;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.Indicators
{
	/// <summary>
	/// Holds the string info that may change from one app to the next
	/// that indicator group viewmodels require when instanced.
	/// </summary>
	public class IndicatorGroupStringData
	{
		/// <summary>
		/// Must not be null or whitespace; the constructor rejects it.
		/// </summary>
		public string Label { get; private set; }

		/// <summary>
		/// What string to display for the undo of resetting the group (when this command is executed).
		/// This will be translated at the last second before displaying so no need to translate it beforehand.
		/// </summary>
		public ProFitStringKeys UndoResetKey { get; private set; }

		/// <summary>
		/// What the string (binaural level indicator group level tool tip) 
		/// is for the two-buttoned control at the top of this screen.
		/// </summary>
		public ProFitStringKeys PresentationLevelToolTip { get; private set; }

		public KeyValuePair<string, string> ExecuteResetDataTracking { get; private set; }
			
		public KeyValuePair<string, string> ExecuteIncrementDataTracking { get; private set; }
			
		public KeyValuePair<string, string> ExecuteDecrementDataTracking { get; private set; }

		/// <summary>
		/// Every tracking pair needs a non-blank key and value, so tracking calls never send empty
		/// names; the string keys are not checked.
		/// </summary>
		public IndicatorGroupStringData(
			string label,
			ProFitStringKeys undoResetKey,
			ProFitStringKeys presentationLevelToolTip,
			KeyValuePair<string, string> executeResetDataTracking,
			KeyValuePair<string, string> executeIncrementDataTracking,
			KeyValuePair<string, string> executeDecrementDataTracking)
		{
			if (string.IsNullOrWhiteSpace(label))
			{
				throw new ArgumentException("Null or whitespace in argument fields", nameof(label));
			}
			// Checks run decrement, increment, reset, so with several bad pairs the exception
			// names the decrement pair first.
			if (string.IsNullOrWhiteSpace(executeDecrementDataTracking.Key) || string.IsNullOrWhiteSpace(executeDecrementDataTracking.Value))
			{
				throw new ArgumentException("Null or whitespace in argument fields", nameof(executeDecrementDataTracking));
			}
			if (string.IsNullOrWhiteSpace(executeIncrementDataTracking.Key) || string.IsNullOrWhiteSpace(executeIncrementDataTracking.Value))
			{
				throw new ArgumentException("Null or whitespace in argument fields", nameof(executeIncrementDataTracking));
			}
			if (string.IsNullOrWhiteSpace(executeResetDataTracking.Key) || string.IsNullOrWhiteSpace(executeResetDataTracking.Value))
			{
				throw new ArgumentException("Null or whitespace in argument fields", nameof(executeResetDataTracking));
			}
			Label = label;
			UndoResetKey = undoResetKey;
			PresentationLevelToolTip = presentationLevelToolTip;
			ExecuteResetDataTracking = executeResetDataTracking;
			ExecuteIncrementDataTracking = executeIncrementDataTracking;
			ExecuteDecrementDataTracking = executeDecrementDataTracking;
		}
		
		/// <summary>
		/// Translated on each call so a language change is picked up without rebuilding this
		/// object.
		/// </summary>
		public string GetTranslatedUndoResetString()
		{
			return UITranslator.GetString(UndoResetKey);
		}

		public string GetTranslatedPresentationLevelToolTip()
		{
			return UITranslator.GetString(PresentationLevelToolTip);
		}
	}
}

/*
 * Holds one session-notes adjustment record: a cloned details object, the fitting side, a pair of
 * adjustment hash-code lists and two identifiers. UndoText builds a short label from the localized
 * adjustment name, a one-based preset number and a side initial. Clone makes a copy for another
 * side that keeps both identifiers, so the copies can be matched to the original.
 */
using System;
using System.Collections.Generic;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;

namespace ProFit.Application.FittingLogicCore.SessionNotes
{
	public class SessionNotesAdjustmentContext : ISessionNotesAdjustmentContext
	{
		/// <summary>
		/// Each new instance draws fresh IDs; Clone replaces them in its object initializer, which
		/// runs after the constructor.
		/// </summary>
		public Guid Id { get; set; } = Guid.NewGuid();
		public Guid UndoSynchronizationId { get; set; } = Guid.NewGuid();

		public SessionNotesAdjustmentContext(ISessionNotesAdjustmentDetails details, FittingSide side)
		{
			// Details are cloned so later edits to the caller's object never change what this
			// record shows. An adjustment the table holds no entry for has none: the engine writes
			// no note for it.
			Details = (details?.Clone() as ISessionNotesAdjustmentDetails)!; ;
			Side = side;
		}


		protected SessionNotesAdjustmentContext(ISessionNotesAdjustmentDetails details, FittingSide side, Pair<List<int>> adjustmentHashCodes) : this(details,side)
		{
			AdjustmentHashCodes = adjustmentHashCodes;
		}

		public FittingSide Side { get; set; }
		public ISessionNotesAdjustmentDetails Details { get; }
		public Pair<List<int>> AdjustmentHashCodes { get; }

		public virtual string UndoText
		{
			get
			{
				var undoText = new System.Text.StringBuilder();

				var sideString = Side switch
				{
					FittingSide.Left => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Side_Left_InitialL),
					FittingSide.Right => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Side_Right_InitialR),
					FittingSide.Binaural => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Side_Bilateral_InitialB),
					_ => string.Empty,
				};

				var stringList = new List<string>() { Details.LocalizedAdjustmentName };

				// The preset index is zero-based, so index 0 appears as [1]; with no preset index
				// no bracket is added.
				if (Details.PresetIndex != null)
					stringList.Add("[" + (Details.PresetIndex != null ? Details.PresetIndex + 1 : null) + "]");

				stringList.Add(sideString);

				undoText.Append(string.Join(" ", stringList));

				return undoText.ToString();
			}
		}

		/// <summary>
		/// The constructor clones Details again, but the AdjustmentHashCodes pair is passed as the
		/// same reference, so the copy and the original share its lists.
		/// </summary>
		public virtual SessionNotesAdjustmentContext Clone(Side side) => new(Details, side!.ToFittingSide(), AdjustmentHashCodes) { Id = Id, UndoSynchronizationId = UndoSynchronizationId };
	}
}

/*
 * Extends the adjustment record with a direction and a step count for up/down changes, plus a
 * group identifier. Its UndoText puts a signed delta in front of the label. Its Clone keeps the
 * identifiers and the delta data for another side.
 */
using System;
using System.Collections.Generic;
using ProFit.Framework.Components;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;

namespace ProFit.Application.FittingLogicCore.SessionNotes
{
	public class UpDownSessionNotesAdjustmentContext : SessionNotesAdjustmentContext
	{
		public UpDownSessionNotesAdjustmentContext(ISessionNotesAdjustmentDetails details, FittingSide side, Pair<List<int>> adjustmentHashCodes, UpDownSessionAdjustmentType upDownAdjustmentType, int adjustmentCount = 1)
			: base(details, side, adjustmentHashCodes)
		{
			UpDownAdjustmentType = upDownAdjustmentType;
			AdjustmentCount = adjustmentCount;
			// Each context starts as its own group, since GroupId equals the new Id until a caller
			// sets it.
			GroupId = Id;
		}

		public Guid GroupId { get; set; }
		public UpDownSessionAdjustmentType UpDownAdjustmentType { get; private set; }
		public int AdjustmentCount { get; private set; }

		public override string UndoText
		{
			get
			{
				var undoText = new System.Text.StringBuilder();

				var deltaDetails = Details as UpDownSessionNotesAdjustmentDetails;
				var deltaLabel = deltaDetails?.LocalizedDeltaLabel;
				// Delta is the step count, signed by direction and multiplied by DeltaMultiplier
				// when the details carry one. For example, 3 steps Down with a multiplier of 2
				// give -6, written as "-6" before the label.
				var delta = AdjustmentCount * (UpDownAdjustmentType == UpDownSessionAdjustmentType.Up ? 1 : -1);
				delta = deltaDetails is { DeltaMultiplier: not null } ? delta * deltaDetails.DeltaMultiplier.Value : delta;

				var sideString = Side switch
				{
					FittingSide.Left => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Side_Left_InitialL),
					FittingSide.Right => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Side_Right_InitialR),
					FittingSide.Binaural => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Side_Bilateral_InitialB),
					_ => string.Empty,
				};

				undoText.Append(delta > 0 ? '+' : '-');
				undoText.Append(Math.Abs(delta));

				var stringList = new List<string>();

				// The optional delta label goes before the adjustment name, and a null or empty
				// label is left out. Details of another type therefore show only the name, preset
				// number and side.
				if (!string.IsNullOrEmpty(deltaLabel))
					stringList.Add(deltaLabel);

				stringList.Add(Details.LocalizedAdjustmentName);

				if (Details.PresetIndex != null)
					stringList.Add("[" + (Details.PresetIndex != null ? Details.PresetIndex + 1 : null) + "]");

				stringList.Add(sideString);

				undoText.Append(" " + string.Join(" ", stringList));

				return undoText.ToString();
			}
		}

		public override SessionNotesAdjustmentContext Clone(Side side) => new UpDownSessionNotesAdjustmentContext(Details, side.ToFittingSide(), AdjustmentHashCodes, UpDownAdjustmentType, AdjustmentCount) { Id = Id, GroupId = GroupId, UndoSynchronizationId = UndoSynchronizationId };
	}
}

/*
 * Represents one side's measurement as a JSON-backed office-system item whose subtype is read from
 * the data header. Side is given when the object is built or taken from the record type, where
 * Measurement means Left and any other type means Right, and Type maps the side back the same way.
 */
using System;
using System.Text;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.Interface;
using ProFitStringEnums;
using PRINOZO.Common.ComponentFramework.Data;
using static System.FormattableString;

namespace ProFit.OfficeSystem
{
	public class OfficeSystemMeasurement : OfficeSystemJsonItem, IOfficeSystemMeasurement
	{
		public OfficeSystemMeasurement(Side side, OfficeSystemMeasurementSubType subType)
			: base((byte) subType)
		{
			Side = side;
		}

		public OfficeSystemMeasurement(IOfficeSystemItemRecord itemRecord)
			: base(itemRecord)
		{
			Side = (itemRecord.Type == ProFit.OfficeSystem.Interface.ItemRecordType.Measurement) ? Side.Left : Side.Right;
		}

		public override ProFit.OfficeSystem.Interface.ItemRecordType Type
		{
			get { return (Side != Side.Left) ? ProFit.OfficeSystem.Interface.ItemRecordType.MeasurementOppositeSide : ProFit.OfficeSystem.Interface.ItemRecordType.Measurement; }
		}

		public OfficeSystemMeasurementSubType SubType
		{
			get { return (OfficeSystemMeasurementSubType) DataHeader.SubType; }
		}

		public Side Side { get; private set; }

		protected override void UpdateItemRecordForSave(IOfficeSystemItemRecord itemRecord)
		{
			// Only real-ear measurements can be saved, with a translated title followed by the
			// side in parentheses; any other subtype throws NotImplementedException.
			if (SubType == OfficeSystemMeasurementSubType.ProFit_Measurement_RealEarMeasurement)
			{
				StringBuilder description = new StringBuilder(UITranslator.GetString(ProFitStringKeys.OSP_Measurement_Title));
				description.Append(' ');
				description.Append(Invariant($"({UITranslator.GetString((Side == Side.Left) ? ProFitStringKeys.OSP_Side_Left : ProFitStringKeys.OSP_Side_Right)})"));
				itemRecord.Description = description.ToString();
				return;
			}

			throw new NotImplementedException($"Unhandled {nameof(OfficeSystemMeasurementSubType)}: {SubType}");
		}
	}
}

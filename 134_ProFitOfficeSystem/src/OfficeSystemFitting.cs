/*
 * Represents one side's fitting as an XML-backed office-system item. Side is fixed when the object
 * is built, either passed in or taken from the record type, and Type maps it back to Fitting or
 * FittingOppositeSide, so a save and reload keep the same side. The subtype lives in the data
 * header and is changed through UpdateSubType. On save, the record description is built from
 * translated text. On load, a default-subtype record with no private data gets that data from its
 * public fitting blob instead.
 */
using System;
using System.Linq;
using System.Text;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.RawDataProvider;
using MineDex.OfficeSystem.RawDataProvider;
using ProFitStringEnums;
using PRINOZO.Common.ComponentFramework.Data;
using static System.FormattableString;

namespace ProFit.OfficeSystem
{
	public class OfficeSystemFitting : OfficeSystemXmlItem, IOfficeSystemFitting
	{
		public OfficeSystemFitting(Side side, OfficeSystemFittingSubType subType = OfficeSystemFittingSubType.ProFit_Fitting)
			: base((byte) subType)
		{
			Side = side;
		}

		public OfficeSystemFitting(IOfficeSystemItemRecord itemRecord)
			: base(itemRecord)
		{
			// Fitting maps to Left; FittingOppositeSide or any other record type maps to Right.
			Side = (itemRecord.Type == ProFit.OfficeSystem.Interface.ItemRecordType.Fitting) ? Side.Left : Side.Right;
		}

		protected override void Initialize()
		{
			base.Initialize();
		}

		public override ProFit.OfficeSystem.Interface.ItemRecordType Type
		{
			get { return (Side != Side.Left) ? ProFit.OfficeSystem.Interface.ItemRecordType.FittingOppositeSide : ProFit.OfficeSystem.Interface.ItemRecordType.Fitting; }
		}

		public OfficeSystemFittingSubType SubType
		{
			get { return (OfficeSystemFittingSubType) DataHeader.SubType; }
		}

		public virtual Side Side { get; private set; }

		public void UpdateSubType(OfficeSystemFittingSubType subType)
		{
			if (this.SubType != subType)
			{
				// The header is replaced rather than edited, and the serialization version is kept
				// so IsLegacy gives the same answer; SetDirty then marks the item for saving.
				DataHeader = new OfficeSystemItemDataHeader((byte) subType, DataHeader.SerializationVersion);
				this.SetDirty();
			}
		}

		protected override void UpdateItemRecordForSave(IOfficeSystemItemRecord itemRecord)
		{
			StringBuilder description = new StringBuilder(UITranslator.GetString(ProFitStringKeys.OSP_Fitting));
			description.Append(" ");
			description.Append(Invariant($"({UITranslator.GetString((Side == Side.Left) ? ProFitStringKeys.OSP_Side_Left : ProFitStringKeys.OSP_Side_Right)})"));
			// When the ShowTechnicalToolbox setting is true, " [v" + display version + "]" is
			// added after the side text in parentheses.
			if (AppConfigSettings.GetAppSettingBool("ShowTechnicalToolbox") == true)
			{
				string appDisplayVersion = VersionNumberProvider.Instance.ProFitDisplayVersion;
				description.Append(Invariant($" [v{appDisplayVersion}]"));
			}
			itemRecord.Description = description.ToString();
		}

		protected override byte[] GetPrivateDataFromRecord(IOfficeSystemItemRecord itemRecord)
		{
			// Only the default ProFit_Fitting subtype with null private data reads it out of the
			// public blob; every other case uses the base lookup.
			if ((itemRecord.PrivateData == null) && (SubType == OfficeSystemFittingSubType.ProFit_Fitting))
			{
				// Crack open the blob to get the "private data"
				return BlobProvider.CrackOpenFittingBlobToGetPrivateData(itemRecord.PublicData);
			}
			else
			{
				return base.GetPrivateDataFromRecord(itemRecord);
			}
		}

		/// <summary>Gets the XML element name of the legacy item data.</summary>
		protected override string LegacyItemDataXmlElement
		{
			// Name of the inner element that DeserializeLegacyItemData searches for in legacy XML
			// before it deserializes what follows.
			get { return "FittingObject"; }
		}

	}
}
